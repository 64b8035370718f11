/*
 * Service entry point: sets the working directory to the executable's folder, initializes logging,
 * then hands control to ConsoleService with MainService.
 */
using System.IO;
using System.Reflection;
using System.ServiceProcess;

namespace SyriVik.eXplorer.Service
{
    class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main(string[] args)
        {
            SetCurrentDirectory();
            LoggingService.InitializeLog();

            ConsoleService.Run<MainService>(args);
        }

        static void SetCurrentDirectory()
        {
            try
            {
                // Relative paths such as the Agent folder used in Run resolve against this folder.
                // A failure is ignored and the inherited directory stays.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            }
            catch { }
        }
    }
}
