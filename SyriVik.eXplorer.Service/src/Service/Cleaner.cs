/*
 * Deletes old .def, .overrides.txt and .exclusions.txt files under ./Agent/ through the injected
 * file system; an error in one pass is logged and skips the passes after it.
 */
using System;

namespace SyriVik.eXplorer.Service
{
    public class Cleaner
    {
        private readonly IFileSystem _fileSystem;

        public Cleaner(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public void Execute()
        {
            try
            {
                _fileSystem.DeleteOldFiles("./Agent/", "*.def", -3);
                _fileSystem.DeleteOldFiles("./Agent/", "*.overrides.txt", -3);
                _fileSystem.DeleteOldFiles("./Agent/", "*.exclusions.txt", -3);
            }
            catch (Exception e)
            {
                LoggingService.Log.Error(e);
            }
        }
    }
}
