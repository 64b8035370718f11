/*
 * Extracts a zip into a folder only after checking that every entry resolves inside it. For each
 * entry it resolves the full path and, with a separator appended, compares it case-insensitively
 * to the folder path plus a separator. For Agent\Update\Extract, an entry ..\x.dll resolves to
 * Agent\Update\x.dll and throws IOException before any file is written.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace SyriVik.eXplorer.Service
{
    public class Zip : IZip
    {
        public void ExtractZip(string zipFilename, string folder)
        {
            using (var zip = Ionic.Zip.ZipFile.Read(zipFilename))
            {
                var baseDir = Path.GetFullPath(folder);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }

                foreach (var entry in zip)
                {
                    var target = Path.GetFullPath(Path.Combine(baseDir, entry.FileName));
                    // Appending the separator lets an entry that resolves to the folder itself
                    // pass the check.
                    if (!(target + Path.DirectorySeparatorChar).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException(string.Format("Zip entry {0} is outside the extraction folder.", entry.FileName));
                    }
                }

                // Existing files of the same name are overwritten without prompting.
                zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
