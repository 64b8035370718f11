/*
 * Wraps file operations behind IFileSystem: it creates and reads text files, copies a directory
 * tree over another, and deletes files older than a day offset, either from one listing or one
 * file at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SyriVik.eXplorer.Service
{
    public class FileSystem : IFileSystem
    {
        public StreamWriter CreateText(string path)
        {
            return File.CreateText(path);
        }


        /// <summary>
        /// Each directory's files are copied before it recurses. Existing targets are overwritten.
        /// Each copy is then set to Normal attributes, which clears read-only so a later overwrite
        /// of it succeeds.
        /// </summary>
        public void CopyAll(DirectoryInfo source, DirectoryInfo dest)
        {
            foreach (var file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(dest.ToString(), file.Name), true);
                File.SetAttributes(Path.Combine(dest.ToString(), file.Name), FileAttributes.Normal);
            }

            foreach (var dir in source.GetDirectories())
            {
                // CreateSubdirectory also returns a folder that already exists, so copying onto an
                // existing tree merges into it.
                var temp = dest.CreateSubdirectory(dir.Name);
                CopyAll(dir, temp);
            }
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public void DeleteOldFiles(string path, string searchPattern, int days)
        {
            var dir = new DirectoryInfo(path);
            if (!dir.Exists)
            {
                return;
            }
            var files = dir.GetFiles(searchPattern);
            // This keeps files written before now plus days, so days must be negative to mean age.
            // With -7, a file last written ten days ago is deleted.
            var list = files.Where(f => f.LastWriteTime < DateTime.Now.AddDays(days));
            foreach (var file in list)
            {
                file.Delete();
            }
        }

        public void DeleteOldFilesLazy(string path, string searchPattern, int days)
        {
            var dir = new DirectoryInfo(path);
            if (!dir.Exists)
            {
                return;
            }
            var keepDeletingFiles = true;
            while (keepDeletingFiles)
            {
                try
                {
                    // The folder is enumerated again after each delete and the first match is
                    // taken. Any exception ends the loop; otherwise a file that cannot be deleted
                    // would be found again forever.
                    var file = dir.EnumerateFiles(searchPattern).FirstOrDefault(f => f.LastWriteTime < DateTime.Now.AddDays(days));
                    if (file != null)
                    {
                        file.Delete();
                    }
                    else
                    {
                        keepDeletingFiles = false;
                    }
                }
                catch (Exception)
                {
                    keepDeletingFiles = false;
                }
            }
        }
    }
}
