/*
 * Downloads a zipped service update, checks it, launches it, and runs a manager tool that repoints
 * the web server address. DownloadAndUpdate calls Download, which empties and recreates
 * Update/Extract under the current directory, fetches the archive through IWebServices and unpacks
 * it there; Update is called only if that succeeds. Update has the Identity tool run a
 * trustexecutable check on the extracted updater and service executables and reports each exit
 * code back to the server. It starts the extracted updater only when both checks return 0. All
 * process work goes through the one injected IProcess, so each ExitCode read refers to the process
 * started just before it.
 */
using System;
using System.Diagnostics;
using System.IO;
using SyriVik.eXplorer.Configuration;
using Ionic.Zip;

namespace SyriVik.eXplorer.Service
{
    public class SelfUpdate
    {
        /// <summary>
        /// Settings are loaded afresh on every call rather than cached, so the next download or
        /// check sees changes to stored settings.
        /// </summary>
        private readonly ISettingsManager _settingsManager;
        private readonly IWebServices _webServices;
        private readonly IProcess _process;

        public SelfUpdate(ISettingsManager settingsManager, IWebServices webServices, IProcess process)
        {
            _settingsManager = settingsManager;
            _webServices = webServices;
            _process = process;
        }

        public void DownloadAndUpdate()
        {
            // Update runs only when Download returns true, meaning the archive was fetched, every
            // entry passed the path check, and extraction finished; Download catches and logs its
            // own failures.
            if (Download())
            {
                Update();
            }
        }

        public bool Download()
        {
            // If Environment.MachineName throws, an empty machine name is sent, so the download
            // request still goes out.
            string machineName = "";
            LoggingService.Log.Info("Downloading Service Update...");
            try
            {
                machineName = Environment.MachineName;
            }
            catch (Exception)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
            }

            try
            {
                // Any leftover extract folder is removed first, so files from an earlier update
                // cannot mix with this one.
                if (Directory.Exists("./Update/Extract"))
                {
                    DeleteDirectory("./Update/Extract");
                }

                if (!Directory.Exists("./Update/Extract"))
                {
                    LoggingService.Log.Info($"Creating directory Update/Extract...");
                    Directory.CreateDirectory("./Update/Extract");
                }

                var settings = _settingsManager.LoadExplorerSettings();

                var url = $"{settings.WebServerUrl}DownloadServiceUpdate?systemname={machineName}&identifier={settings.Identifier}";
                // The archive is saved in Update under the current directory, which is also where
                // the relative ./Update paths resolve.
                var outputFilePath = Path.Combine(Path.Combine(Environment.CurrentDirectory, "Update"),
                    "SyriVik.eXplorer.Service.Update.zip");

                LoggingService.Log.Debug($"Requesting to {url}.");

                // The proxy address and credentials are passed only when the settings enable them,
                // and empty strings are sent otherwise; the password is passed on in its encrypted
                // form.
                _webServices.DoRequest("downloadfile", url, settings.HasProxy ? settings.ProxyServerAndPortLegacy : "",outputFilePath, settings.HasProxyAuth ? settings.ProxyUsername : "", settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "", settings.IsServiceUser, "", null);

                LoggingService.Log.Debug("Extracting files ...");
                using (var zip = ZipFile.Read(outputFilePath))
                {
                    // Trailing separators are trimmed so the directory compares equal to itself,
                    // and the entry check below can add exactly one separator.
                    var extractDirectory = Path.GetFullPath("./Update/Extract").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    // Every entry is checked before ExtractAll runs, so a single entry that
                    // resolves outside the folder rejects the whole archive and nothing is
                    // extracted.
                    foreach (var entry in zip)
                    {
                        var entryPath = Path.GetFullPath(Path.Combine(extractDirectory, entry.FileName));
                        // An entry passes only if it resolves to the extract directory itself or
                        // to a path below it; the comparison ignores case. With extractDirectory
                        // C:\svc\Update\Extract, the entry "a\b.dll" gives
                        // C:\svc\Update\Extract\a\b.dll and passes. The entry "..\Extract2\x"
                        // gives C:\svc\Update\Extract2\x; it shares the text prefix but fails,
                        // because a separator is appended before the StartsWith test.
                        if (!string.Equals(entryPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), extractDirectory, StringComparison.OrdinalIgnoreCase) &&
                            !entryPath.StartsWith(extractDirectory + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new IOException($"Zip entry {entry.FileName} is outside of the extract directory.");
                        }
                    }

                    // The folder was just emptied, so overwriting only matters when the archive
                    // itself holds the same path twice.
                    zip.ExtractAll("./Update/Extract", ExtractExistingFileAction.OverwriteSilently);
                }

                LoggingService.Log.Debug("DownloadServiceUpdate returning true ...");
                return true;
            }
            catch (Exception ex)
            {
                // A failure while clearing, downloading, checking or extracting is logged and
                // turned into a false result.
                LoggingService.Log.Error(ex);
            }

            return false;
        }
        
        /// <summary>
        /// Removes targetDir depth first. Each file has its attributes reset to Normal, since
        /// File.Delete refuses read-only files; subdirectories are cleared recursively; then the
        /// now-empty directory is removed with a non-recursive Directory.Delete. Any error
        /// propagates to the caller.
        /// </summary>
        public static void DeleteDirectory(string targetDir)
        {
            var files = Directory.GetFiles(targetDir);
            var dirs = Directory.GetDirectories(targetDir);

            foreach (var file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (var dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(targetDir, false);
        }

        public void Update()
        {
            LoggingService.Log.Info("Replacing Service...");

            ExplorerSettings settings = null;
            var machineName = "";
            var updaterExe = "SyriVik.eXplorer.Service.Updater.exe";
            var serviceExe = "SyriVik.eXplorer.Service.exe";

            try
            {
                settings = _settingsManager.LoadExplorerSettings();
                machineName = Environment.MachineName;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
                LoggingService.Log.Error(ex);
            }

            try
            {
                // First gate: the Identity tool gets trustexecutable, the relative path of the
                // extracted updater and the identity arguments from settings, and is given up to
                // 30 seconds.
                var updaterProcessStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = ".",
                    FileName = "SyriVik.eXplorer.Identity.exe",
                    Arguments = "trustexecutable Update\\Extract\\" + updaterExe + " " + settings.ToIdentityArgs(),
                    UseShellExecute = false
                };

                _process.Start(updaterProcessStartInfo);
                _process.WaitForExit(30000);

                try
                {
                    // The exit code is sent as the message of a PostIdentity call with
                    // status=check. A failed report is only logged and does not stop the update.
                    var updaterPostIdentityAsUrl =
                        $"{settings.WebServerUrl}PostIdentity?systemname={machineName}&identifier={settings.Identifier}&component={updaterExe}&status=check&message={_process.ExitCode}";
                    _webServices.DoRequest("request", updaterPostIdentityAsUrl, settings.HasProxy ? settings.ProxyServerAndPortLegacy : "", "",
                        settings.HasProxyAuth ? settings.ProxyUsername : "",
                        settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "", settings.IsServiceUser, "", null);
                }
                catch (Exception ex)
                {
                    LoggingService.Log.Error(ex);
                }


                // A non-zero result from the updater check ends Update here, so the service
                // executable is never checked and nothing is launched.
                if (_process.ExitCode != 0)
                {
                    LoggingService.Log.Debug($"Identity Updater ExitCode {_process.ExitCode}");
                    return;
                }

                // Second gate: the same check for the extracted service executable, reported in
                // the same way.
                var serviceProcessStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = ".",
                    FileName = "SyriVik.eXplorer.Identity.exe",
                    Arguments = "trustexecutable Update\\Extract\\" + serviceExe + " " + settings.ToIdentityArgs(),
                    UseShellExecute = false
                };

                _process.Start(serviceProcessStartInfo);
                _process.WaitForExit(30000);

                try
                {
                    var serviceIdentityAsUrl =
                        string.Format("{0}PostIdentity?systemname={1}&identifier={2}&component={3}&status=check&message={4}",
                            settings.WebServerUrl,
                            machineName,
                            settings.Identifier,
                            serviceExe,
                            _process.ExitCode);
                    _webServices.DoRequest("request", serviceIdentityAsUrl, settings.HasProxy ? settings.ProxyServerAndPortLegacy : "", "",
                        settings.HasProxyAuth ? settings.ProxyUsername : "",
                        settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "", settings.IsServiceUser, "", null);
                }
                catch (Exception ex)
                {
                    LoggingService.Log.Error(ex);
                }

                // A non-zero result here also stops the update before the updater is started.
                if (_process.ExitCode != 0)
                {
                    LoggingService.Log.Debug($"Identity Service ExitCode {_process.ExitCode}");
                    return;
                }

                // Both checks returned 0, so the extracted updater is started with Update\Extract
                // as its working directory, and Update returns without waiting for it.
                var updaterRunProcessStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = "Update\\Extract",
                    FileName = "Update\\Extract\\" + updaterExe,
                    UseShellExecute = false
                };

                LoggingService.Log.Debug($"Running {updaterRunProcessStartInfo.FileName}");

                _process.Start(updaterRunProcessStartInfo);
            }
            catch (Exception ex)
            {
                // A failure in starting or waiting on any process is logged, and Update ends
                // without rethrowing.
                LoggingService.Log.Error(ex);
            }
        }

        /// <summary>
        /// Runs the same two trustexecutable checks and PostIdentity reports as Update but ignores
        /// their exit codes: both checks run unless one throws, and no updater is ever launched.
        /// </summary>
        public void CheckIdentity()
        {
            LoggingService.Log.Info("CheckIdentity...");

            ExplorerSettings settings = null;
            var machineName = "";
            var updaterExe = "SyriVik.eXplorer.Service.Updater.exe";
            var serviceExe = "SyriVik.eXplorer.Service.exe";

            try
            {
                settings = _settingsManager.LoadExplorerSettings();
                machineName = Environment.MachineName;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
                LoggingService.Log.Error(ex);
            }

            try
            {
                var updaterProcessStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = ".",
                    FileName = "SyriVik.eXplorer.Identity.exe",
                    Arguments = "trustexecutable Update\\Extract\\" + updaterExe + " " + settings.ToIdentityArgs(),
                    UseShellExecute = false
                };

                _process.Start(updaterProcessStartInfo);
                _process.WaitForExit(30000);

                try
                {
                    var updaterPostIdentityAsUrl =
                        $"{settings.WebServerUrl}PostIdentity?systemname={machineName}&identifier={settings.Identifier}&component={updaterExe}&status=check&message={_process.ExitCode}";
                    _webServices.DoRequest("request", updaterPostIdentityAsUrl, settings.HasProxy ? settings.ProxyServerAndPortLegacy : "", "",
                        settings.HasProxyAuth ? settings.ProxyUsername : "",
                        settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "", settings.IsServiceUser, "", null);
                }
                catch (Exception ex)
                {
                    LoggingService.Log.Error(ex);
                }

                var serviceProcessStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = ".",
                    FileName = "SyriVik.eXplorer.Identity.exe",
                    Arguments = "trustexecutable Update\\Extract\\" + serviceExe + " " + settings.ToIdentityArgs(),
                    UseShellExecute = false
                };

                _process.Start(serviceProcessStartInfo);
                _process.WaitForExit(30000);

                try
                {
                    var serviceIdentityAsUrl =
                        string.Format("{0}PostIdentity?systemname={1}&identifier={2}&component={3}&status=check&message={4}",
                            settings.WebServerUrl,
                            machineName,
                            settings.Identifier,
                            serviceExe,
                            _process.ExitCode);
                    _webServices.DoRequest("request", serviceIdentityAsUrl, settings.HasProxy ? settings.ProxyServerAndPortLegacy : "", "",
                        settings.HasProxyAuth ? settings.ProxyUsername : "",
                        settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "", settings.IsServiceUser, "", null);
                }
                catch (Exception ex)
                {
                    LoggingService.Log.Error(ex);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }
        }

        /// <summary>
        /// Runs the manager tool with changeweburl and a fixed address, waits up to 30 seconds and
        /// returns the tool's exit code. It returns -1 when starting or waiting throws.
        /// </summary>
        public int MoveToMps()
        {
            try
            {
                var managerProcessStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = ".",
                    FileName = "SyriVik.eXplorer.Service.Manager.exe",
                    Arguments = "changeweburl https://collector.example/explorer/",
                    UseShellExecute = false
                };
                
                LoggingService.Log.Debug($"Running {managerProcessStartInfo.FileName}");

                _process.Start(managerProcessStartInfo);
                _process.WaitForExit(30000);
                return _process.ExitCode;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }

            return -1;
        }

        /// <summary>
        /// Works the same way as MoveToMps, but passes the other fixed address to changeweburl.
        /// </summary>
        public int MoveToHpac()
        {
            try
            {
                var managerProcessStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = ".",
                    FileName = "SyriVik.eXplorer.Service.Manager.exe",
                    Arguments = "changeweburl https://secondary.example/explorer/",
                    UseShellExecute = false
                };
                
                LoggingService.Log.Debug($"Running {managerProcessStartInfo.FileName}");

                _process.Start(managerProcessStartInfo);
                _process.WaitForExit(30000);
                return _process.ExitCode;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }

            return -1;
        }
    }
}
