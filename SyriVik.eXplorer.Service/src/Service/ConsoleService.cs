using System;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.Reflection;

namespace SyriVik.eXplorer.Service
{
    /// <summary>
    /// Extension of a ServiceBase class that allows the service to
    /// be run as a console application.
    /// </summary>
    public class ConsoleService : ServiceBase
    {
        #region Properties

        /// <summary>
        /// Signals that the service was stopped.
        /// </summary>
        public bool IsStopped { get; set; }

        #endregion

        #region Run

        /// <summary>
        /// Runs the service as a console application.
        /// </summary>
        /// <param name="args">The arguments.</param>
        private void RunConsole(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());

            OnStart(args);

            // Blocks until any key is pressed, then stops the service as if the service control
            // manager had done it.
            Console.ReadKey();

            OnStop();
        }

        #endregion

        /// <summary>
        /// Runs the specified service as a console application
        /// or a Windows service depending whether the user is
        /// interactive or not.
        /// </summary>
        /// <param name="args">The arguments.</param>
        public static void Run<TService>(string[] args) where TService : ConsoleService, new()
        {
            // This stays true for console runs, so their exceptions are printed and the program
            // waits for a key. For install and uninstall it is cleared before the installer runs,
            // so their errors stay silent.
            var fShowError = true;

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            if (Environment.UserInteractive)
            {
                try
                {
                    //  The user can pass the action to perform (-I for install and -U for uninstall)
                    switch (args.Length > 0 ? args[0].ToUpperInvariant() : string.Empty)
                    {
                        case "-I":
                        case "/I":
                            fShowError = false;
                            // The calling assembly is used rather than this one, so the executable
                            // that calls Run is the one installed.
                            ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetCallingAssembly().Location });
                            break;
                        case "-U":
                        case "/U":
                            fShowError = false;
                            ManagedInstallerClass.InstallHelper(new string[] { "/U", Assembly.GetCallingAssembly().Location });
                            break;
                        default:
                            new TService().RunConsole(args);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    if (fShowError == true)
                    {
                        Console.Error.WriteLine(ex.Message);

                        Console.ReadKey();
                    }
                }
            }
            else
            {
                // Without an interactive user, the service is handed to the service control
                // manager.
                Run(new TService());
            }
        }

        public static void ChangeProxySettings(string proxyUserName, string proxyPassword)
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = "SyriVik.eXplorer.Service.exe.config" },
                ConfigurationUserLevel.None);
            var mySection = config.GetSection("appSettings") as AppSettingsSection;
            if (mySection != null)
            {
                // This throws if any of these keys is absent from appSettings. Saving with Minimal
                // writes only the changed values.
                mySection.Settings["hasProxyAuth"].Value = "true";
                mySection.Settings["isServiceUser"].Value = "false";
                mySection.Settings["proxyUsername"].Value = proxyUserName;
                mySection.Settings["proxyPassword"].Value = proxyPassword;
                config.Save(ConfigurationSaveMode.Minimal);
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Non-Exception objects thrown by other runtimes are ignored rather than logged.
            if (e.ExceptionObject is Exception)
                LoggingService.Log.Error(e.ExceptionObject);
        }
    }
}
