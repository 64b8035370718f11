/*
 * Fetches a package from the configured web server, has a separate identity tool vet the extracted
 * updater executable, then runs that updater to install, uninstall or restart the managed
 * component. DownloadAndExecute drives the sequence of download and extract, identity check, and
 * one updater run. Each step returns a bool and logs instead of throwing. Settings, web requests,
 * process launching and archive extraction all come through injected interfaces, and every step
 * works on the UpdateJAMC folder under the current directory. The single injected process object
 * is reused by the check and the updater run, so its ExitCode reads depend on that call order.
 */
using System;
using System.Diagnostics;
using System.IO;
using SyriVik.eXplorer.Configuration;

namespace SyriVik.eXplorer.Service
{
    public class JamcManager
    {
        /// <summary>
        /// Install and Uninstall fetch the full package while Restart fetches only the updater; all
        /// three end in the same updater run with a matching argument.
        /// </summary>
        public enum JamcAction
        {
            Install,
            Uninstall,
            Restart
        }
        /// <summary>
        /// This is the executable that the identity check vets and that every action launches from
        /// UpdateJAMC/Extract; both the launch path and the trust argument are built from this
        /// value.
        /// </summary>
        public static string JamcUpdaterName = @"SyriVik.eXplorer.Jamc.Updater.exe";
        private readonly ISettingsManager _settingsManager;
        private readonly IWebServices _webServices;
        private readonly IProcess _process;
        private readonly IFileSystem _fileSystem;
        private readonly IZip _zip;

        public JamcManager(ISettingsManager settingsManager, IWebServices webServices, IProcess process, IFileSystem fileSystem, IZip zip)
        {
            _settingsManager = settingsManager;
            _webServices = webServices;
            _process = process;
            _fileSystem = fileSystem;
            _zip = zip;
        }

        /// <summary>
        /// The identity check runs only after a successful download, and the updater runs only if
        /// both succeed. The final run's result is logged but not returned, so callers cannot tell
        /// success from failure.
        /// </summary>
        public void DownloadAndExecute(JamcAction jamcAction)
        {
            bool downloadCompleted;
            if (jamcAction == JamcAction.Install || jamcAction == JamcAction.Uninstall)
                downloadCompleted = DownloadJamc();
            else
                downloadCompleted = DownloadJamcUpdater();
            if (downloadCompleted && CheckIdentity())
            {
                if (jamcAction == JamcAction.Install)
                {
                    var installResult = InstallJamc();
                    LoggingService.Log.Debug(string.Format("Download and install {0}", installResult));
                }
                else if (jamcAction == JamcAction.Uninstall)
                {
                    var uninstallResult = UninstallJamc();
                    LoggingService.Log.Debug(string.Format("Download and uninstall {0}", uninstallResult));
                }
                else if (jamcAction == JamcAction.Restart)
                {
                    var restartResult = RestartJamc();
                    LoggingService.Log.Debug(string.Format("Download and restart {0}", restartResult));
                }
            }
        }

        /// <summary>
        /// Downloads the package to UpdateJAMC/SyriVik.eXplorer.JAMC.zip and extracts it into
        /// UpdateJAMC/Extract, returning true only when the request and the extraction both
        /// complete without throwing.
        /// </summary>
        private bool DownloadJamc()
        {
            string machineName = "";
            LoggingService.Log.Info("Downloading JAMC...");
            try
            {
                // An unreadable machine name leaves systemname empty in the query rather than
                // aborting the download.
                machineName = Environment.MachineName;
            }
            catch (System.Exception)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
            }
            try
            {
                // Creating the extract folder also creates UpdateJAMC, so the download has a
                // directory to write the zip into.
                if (!Directory.Exists(@"./UpdateJAMC/Extract"))
                {
                    LoggingService.Log.Info("Creating directory /UpdateJAMC/Extract...");
                    Directory.CreateDirectory(@"./UpdateJAMC/Extract");
                }
                ExplorerSettings settings = _settingsManager.LoadExplorerSettings();
                // The endpoint name goes straight after WebServerUrl; with machine PC1 and
                // identifier 42 the query reads DownloadJamc?systemname=PC1&identifier=42.
                string url = string.Format("{0}DownloadJamc?systemname={1}&identifier={2}", settings.WebServerUrl, machineName, settings.Identifier);
                string filePath = Path.Combine(Path.Combine(Environment.CurrentDirectory, "UpdateJAMC"), "SyriVik.eXplorer.JAMC.zip");

                LoggingService.Log.Debug(string.Format("Requesting to {0}.", url));
                // Proxy address and credentials are passed only when the matching settings flags
                // are set, otherwise as empty strings; the zip path goes in as the target file.
                _webServices.DoRequest("downloadfile", url, 
                    settings.HasProxy ? settings.ProxyServerAndPortLegacy : "",
                    filePath,
                    settings.HasProxyAuth ? settings.ProxyUsername : "",
                    settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "",
                    settings.IsServiceUser, "", null);

                LoggingService.Log.Debug("Extracting files ...");
                // Any exception from the request or the extraction lands in the catch below and
                // yields false.
                _zip.ExtractZip(filePath, @"./UpdateJAMC/Extract");

                LoggingService.Log.Debug("DownloadJamc returning true ...");

                return true;
            }
            catch (System.Exception e)
            {
                LoggingService.Log.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Follows the same flow as DownloadJamc against the DownloadJamcUpdater endpoint, and
        /// shares its zip name and extract folder.
        /// </summary>
        private bool DownloadJamcUpdater()
        {
            string machineName = "";
            LoggingService.Log.Info("Downloading JAMC Updater...");
            try
            {
                machineName = Environment.MachineName;
            }
            catch (System.Exception)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
            }
            try
            {
                if (!Directory.Exists(@"./UpdateJAMC/Extract"))
                {
                    LoggingService.Log.Info("Creating directory /UpdateJAMC/Extract...");
                    Directory.CreateDirectory(@"./UpdateJAMC/Extract");
                }
                ExplorerSettings settings = _settingsManager.LoadExplorerSettings();
                string url = string.Format("{0}DownloadJamcUpdater?systemname={1}&identifier={2}", settings.WebServerUrl, machineName, settings.Identifier);
                string filePath = Path.Combine(Path.Combine(Environment.CurrentDirectory, "UpdateJAMC"), "SyriVik.eXplorer.JAMC.zip");

                LoggingService.Log.Debug(string.Format("Requesting to {0}.", url));
                _webServices.DoRequest("downloadfile", url,
                    settings.HasProxy ? settings.ProxyServerAndPortLegacy : "",
                    filePath,
                    settings.HasProxyAuth ? settings.ProxyUsername : "",
                    settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "",
                    settings.IsServiceUser,
                    "", null);

                LoggingService.Log.Debug("Extracting files ...");
                _zip.ExtractZip(filePath, @"./UpdateJAMC/Extract");

                LoggingService.Log.Debug("DownloadJamc returning true ...");

                return true;
            }
            catch (System.Exception e)
            {
                LoggingService.Log.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Asks SyriVik.eXplorer.Identity.exe to vet the extracted updater, reports its exit code
        /// to the server, and returns true only for exit code 0.
        /// </summary>
        private bool CheckIdentity()
        {
            ExplorerSettings settings = null;
            string machineName = "";
            try
            {
                // If settings fail to load, settings stays null and the ToIdentityArgs call below
                // throws, which the outer catch turns into false; the logged message mentions only
                // the machine name in either case.
                settings = _settingsManager.LoadExplorerSettings();
                machineName = Environment.MachineName;
            }
            catch (System.Exception)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
            }
            try
            {
                // The working directory is the service's current folder, so the relative
                // executable name and the UpdateJAMC\Extract path in the arguments both resolve
                // from there.
                var processStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = @".",
                    FileName = "SyriVik.eXplorer.Identity.exe",
                    Arguments = "trustexecutable UpdateJAMC\\Extract\\" + JamcUpdaterName + " " + settings.ToIdentityArgs(),
                    UseShellExecute = false
                };
                _process.Start(processStartInfo);
                // Waits up to 30000 ms; the exit code is then read from the same process wrapper,
                // both for the server report and for the pass/fail decision.
                _process.WaitForExit(30000);

                // Envoi de l'état au serveur
                try
                {
                    // The identity exit code travels as the message parameter, with status=check
                    // and the updater name as component. A failed report is logged in its own
                    // catch and does not change the result, which depends only on the exit code.
                    string url = string.Format("{0}PostIdentity?systemname={1}&identifier={2}&component={3}&status=check&message={4}",
                                                settings.WebServerUrl, machineName, settings.Identifier, JamcUpdaterName, _process.ExitCode);
                    _webServices.DoRequest("request", url,
                            settings.HasProxy ? settings.ProxyServerAndPortLegacy : "",
                            "",
                            settings.HasProxyAuth ? settings.ProxyUsername : "",
                            settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "",
                            settings.IsServiceUser,
                            "", null);
                }
                catch (System.Exception e)
                {
                    LoggingService.Log.Error(e);
                }

                if (_process.ExitCode != 0)
                {
                    LoggingService.Log.Debug(string.Format("Identity ExitCode {0}", _process.ExitCode));
                    return false;
                }
                return true;
            }
            catch (System.Exception e)
            {
                LoggingService.Log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Runs the updater with the install argument from inside the extract folder, waiting up to
        /// 30000 ms. Exit code 0 maps to true, and any launch error yields false.
        /// </summary>
        private bool InstallJamc()
        {
            try
            {
                var processStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = @"./UpdateJAMC/Extract/",
                    FileName = "./UpdateJAMC/Extract/" + JamcUpdaterName,
                    Arguments = "install",
                    UseShellExecute = false
                };
                _process.Start(processStartInfo);
                _process.WaitForExit(30000);
                if (_process.ExitCode != 0)
                {
                    LoggingService.Log.Debug(string.Format("InstallJamc ExitCode {0}", _process.ExitCode));
                    return false;
                }
                return true;
            }
            catch (System.Exception e)
            {
                LoggingService.Log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Same as InstallJamc, but with the uninstall argument.
        /// </summary>
        private bool UninstallJamc()
        {
            try
            {
                var processStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = @"./UpdateJAMC/Extract/",
                    FileName = "./UpdateJAMC/Extract/" + JamcUpdaterName,
                    Arguments = "uninstall",
                    UseShellExecute = false
                };
                _process.Start(processStartInfo);
                _process.WaitForExit(30000);
                if (_process.ExitCode != 0)
                {
                    LoggingService.Log.Debug(string.Format("UninstallJamc ExitCode {0}", _process.ExitCode));
                    return false;
                }
                return true;
            }
            catch (System.Exception e)
            {
                LoggingService.Log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Same as InstallJamc, but with the restart argument.
        /// </summary>
        private bool RestartJamc()
        {
            try
            {
                var processStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = @"./UpdateJAMC/Extract/",
                    FileName = "./UpdateJAMC/Extract/" + JamcUpdaterName,
                    Arguments = "restart",
                    UseShellExecute = false
                };
                _process.Start(processStartInfo);
                _process.WaitForExit(30000);
                if (_process.ExitCode != 0)
                {
                    LoggingService.Log.Debug(string.Format("RestartJamc ExitCode {0}", _process.ExitCode));
                    return false;
                }
                return true;
            }
            catch (System.Exception e)
            {
                LoggingService.Log.Error(e);
                return false;
            }
        }
    }
}
