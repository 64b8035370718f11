/*
 * Runs the service's maintenance tasks against the web server named in the explorer settings. It
 * downloads and extracts an agent update, trust-checks the extracted files, copies them over the
 * stopped agent, reports each step and relaunches the agent. It also zips local logs, or the whole
 * working folder, and uploads them, and it starts the Explorer.Jam console to register. Every task
 * reloads settings, resolves paths against the current directory and sends requests through
 * IWebServices, passing empty strings when no proxy or proxy authentication is set. Update depends
 * on DownloadAgentUpdate running before ReplaceAgent, because the replace step checks and copies
 * what the download extracted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SyriVik.eXplorer.Configuration;

namespace SyriVik.eXplorer.Service
{
    public class ExplorerManager
    {
        /// <summary>
        /// Process name that ReplaceAgent polls; with .exe appended, it is also the executable that
        /// Update launches from the Agent folder.
        /// </summary>
        public static string ExplorerAgentName = "SNMPAgent";
        /// <summary>
        /// Base name of the console executable under Agent\Explorer.Jam that RegisterJamc starts.
        /// </summary>
        public static string ExplorerJamName = "Explorer.Jam.Console";
        public static string ExplorerConfiguratorName = "SyriVik.eXplorer.ConfigurationUtility.exe";

        private readonly ISettingsManager _settingsManager;
        private readonly IWebServices _webServices;
        private readonly IProcess _process;
        private readonly IFileSystem _fileSystem;
        private readonly IZip _zip;

        /// <summary>
        /// Process starts, web requests, text-file creation, tree copies and zip extraction go
        /// through these injected services; directory checks, the log zips and file reads call
        /// System.IO directly.
        /// </summary>
        public ExplorerManager(ISettingsManager settingsManager, IWebServices webServices, IProcess process, IFileSystem fileSystem, IZip zip)
        {
            _settingsManager = settingsManager;
            _webServices = webServices;
            _process = process;
            _fileSystem = fileSystem;
            _zip = zip;
        }

        /// <summary>
        /// The completion report and the agent relaunch run only when both download and replacement
        /// return true. They sit in separate try blocks, so a failed report still leads to the
        /// relaunch.
        /// </summary>
        public void Update()
        {
            // Stays empty when the machine name cannot be read, and the requests then carry an
            // empty systemname.
            var machineName = "";
            try
            {
                machineName = Environment.MachineName;
            }
            catch (Exception) { LoggingService.Log.Debug("Cannot obtain MachineName."); }

            // The && short-circuits, so ReplaceAgent, which can wait without limit for the running
            // agent to stop, is entered only after a download and extraction that did not throw.
            if (DownloadAgentUpdate() && ReplaceAgent())
            {
                ExplorerSettings explorerSettings = null;
                try
                {
                    explorerSettings = _settingsManager.LoadExplorerSettings();
                    // The action name is appended to WebServerUrl with no separator, so the base
                    // must end with a slash; a base ending in explorer/ gives
                    // explorer/SetExplorerAgentUpdateCompleted?systemname=...&identifier=....
                    var url = string.Format("{0}SetExplorerAgentUpdateCompleted?systemname={1}&identifier={2}", explorerSettings.WebServerUrl, machineName, explorerSettings.Identifier);

                    LoggingService.Log.Debug(string.Format("Requesting to {0}", url));
                    // The returned string is only logged; success is not judged from it.
                    var result = _webServices.DoRequest("request", url,
                        explorerSettings.HasProxy ? explorerSettings.ProxyServerAndPortLegacy : "",
                        "",
                        explorerSettings.HasProxyAuth ? explorerSettings.ProxyUsername : "",
                        explorerSettings.HasProxyAuth ? explorerSettings.ProxyPasswordEncrypted : "",
                        explorerSettings.IsServiceUser,
                        "",
                        null);
                    LoggingService.Log.Debug(string.Format("Request to {0} returned {1}.", url, result));
                }
                catch (Exception ex)
                {
                    LoggingService.Log.Error(ex);
                }

                try
                {
                    // Produces a new <guid>.def name on each run, so every relaunch gets its own
                    // empty file.
                    var name = string.Format("{0}.def", Guid.NewGuid().ToString("D"));

                    // The file is written before the agent starts because the agent receives its
                    // name through -D: and runs with Agent as its working directory, so the bare
                    // name refers to this file.
                    using (var sw = _fileSystem.CreateText(string.Format(@"Agent\{0}", name)))
                    {
                        sw.Write("");
                    }

                    // If settings failed to load above, explorerSettings is null here and the
                    // exception lands in the catch below. The same happens when Customers is
                    // empty, because First throws. The last value is the server URL in lower case
                    // with every explorer/ removed, so a base ending in /Explorer/ yields the
                    // lower-case parent path.
                    var args = string.Format("{0} -P:{1} -D:{2} -sid:{3} -mpsurl:{4}",
                        explorerSettings.ToAgentArgs(),
                        explorerSettings.Customers.First(),
                        name,
                        explorerSettings.Identifier,
                        explorerSettings.WebServerUrl.ToLower().Replace(@"explorer/", ""));

                    // With UseShellExecute false, WorkingDirectory is not used to locate the
                    // executable. FileName is therefore resolved from the service's current
                    // directory, while the agent itself runs inside Agent.
                    ProcessStartInfo processStartInfo = new ProcessStartInfo
                    {
                        WorkingDirectory = @"Agent",
                        FileName = string.Format("Agent\\{0}.exe", ExplorerAgentName),
                        Arguments = args,
                        UseShellExecute = false
                    };
                    LoggingService.Log.Debug(string.Format("Running post update {0} {1}", processStartInfo.FileName, args));
                    // Nothing here waits for the agent or reads its exit code.
                    _process.Start(processStartInfo);
                }
                catch (Exception ex)
                {
                    // This same message is logged whatever step failed, including the process
                    // start.
                    LoggingService.Log.Error("Unable to create empty def file.");
                    LoggingService.Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Empties Agent/Update/Extract, downloads the update zip into Agent/Update and extracts it
        /// into Extract. It returns true only when none of these steps throws; the download's
        /// result string is never inspected.
        /// </summary>
        private bool DownloadAgentUpdate()
        {
            string machineName = "";

            LoggingService.Log.Info("Downloading Agent Update...");
            try
            {
                machineName = Environment.MachineName;
            }
            catch (Exception) { LoggingService.Log.Debug("Cannot obtain MachineName."); }
            try
            {
                // What an earlier update left in Extract goes first, so only this package is
                // copied. CreateDirectory also creates the Agent and Update parents, so the download
                // destination folder exists before the request.
                if (Directory.Exists(@"./Agent/Update/Extract"))
                {
                    Directory.Delete(@"./Agent/Update/Extract", true);
                }
                if (!Directory.Exists(@"./Agent/Update/Extract"))
                {
                    LoggingService.Log.Info(@"Creating directory Agent/Update/Extract...");
                    Directory.CreateDirectory(@"./Agent/Update/Extract");
                }
                // Settings load after the directories are prepared, so a load failure returns
                // false with Extract already emptied.
                var explorerSettings = _settingsManager.LoadExplorerSettings();
                var url = string.Format("{0}DownloadAgentUpdate?systemname={1}&identifier={2}", explorerSettings.WebServerUrl, machineName, explorerSettings.Identifier);
                // Absolute path, e.g. <current dir>\Agent\Update\SyriVik.eXplorer.Update.zip.
                var dest = Path.Combine(Path.Combine(Environment.CurrentDirectory, Path.Combine("Agent", "Update")), "SyriVik.eXplorer.Update.zip");
                
                LoggingService.Log.Debug(string.Format("Requesting to {0}.", url));
                // The "downloadfile" request writes to dest, and ExtractZip below reads the same
                // path. ExtractZip throws if any entry would resolve outside Extract, and that
                // makes this method return false.
                _webServices.DoRequest("downloadfile", 
                    url,
                    explorerSettings.HasProxy ? explorerSettings.ProxyServerAndPortLegacy : "",
                    dest,
                    explorerSettings.HasProxyAuth ? explorerSettings.ProxyUsername : "",
                    explorerSettings.HasProxyAuth ? explorerSettings.ProxyPasswordEncrypted : "",
                    explorerSettings.IsServiceUser,
                    "",
                    null);

                LoggingService.Log.Debug("Extracting files ...");
                // Overwrites files of the same name in the emptied Extract.
                _zip.ExtractZip(dest, @"./Agent/Update/Extract");

                LoggingService.Log.Debug("DownloadAgentUpdate returning true ...");
                return true;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex); 
            }
            // Reached only when a step threw; Update then skips replacement and the relaunch.
            return false;
        }

        /// <summary>
        /// Trust-checks the extracted agent and every other executable and library and reports each
        /// result. It then waits until the running agent has stopped before copying the update over
        /// it. Returns false only when a check fails; otherwise it loops until the copy succeeds.
        /// </summary>
        private bool ReplaceAgent()
        {
            LoggingService.Log.Info("Replacing Agent ...");

            // Stays null if loading throws; the first check then fails on ToIdentityArgs, and the
            // outer catch returns false before anything is copied.
            ExplorerSettings explorerSettings = null;
            string machineName = "";
            // The agent names the replace report; it and every other executable and library that
            // CopyAll below copies are trust-checked first.
            string component = "SNMPAgent.exe";
            try
            {
                explorerSettings = _settingsManager.LoadExplorerSettings();
                machineName = Environment.MachineName;
            }
            catch (Exception ex) { LoggingService.Log.Debug("Cannot obtain MachineName."); LoggingService.Log.Error(ex); }
            try
            {
                // Relative to the current directory. Because no trailing separator is given,
                // FullName has none, and the Substring below relies on that.
                var extract = new DirectoryInfo(@"Agent\Update\Extract");
                // Yields SNMPAgent.exe first, then each .exe or .dll anywhere under Extract as a
                // path relative to it: Extract\lib\a.dll becomes lib\a.dll, where the +1 skips the
                // separator. Distinct drops the agent's second entry when it sits at Extract's
                // root with the same casing.
                foreach (var checkedComponent in new[] { component }.Concat(extract.GetFiles("*.*", SearchOption.AllDirectories)
                    .Where(f => f.Extension.Equals(".exe", StringComparison.OrdinalIgnoreCase) || f.Extension.Equals(".dll", StringComparison.OrdinalIgnoreCase))
                    .Select(f => f.FullName.Substring(extract.FullName.Length + 1))).Distinct())
                {
                    // Runs the identity executable from the current directory with the
                    // trustexecutable verb, the component's path under Extract and the
                    // settings-derived identity arguments.
                    var psi = new ProcessStartInfo
                    {
                        WorkingDirectory = @".",
                        FileName = "SyriVik.eXplorer.Identity.exe",
                        Arguments = "trustexecutable Agent\\Update\\Extract\\" + checkedComponent + " " + explorerSettings.ToIdentityArgs(),
                        UseShellExecute = false,
                    };

                    _process.Start(psi);
                    // Waits at most 30 000 ms (30 seconds); the exit code read afterwards is both
                    // reported and tested.
                    _process.WaitForExit(30000);

                    try
                    {
                        // status=check, with the exit code as the message, is sent for passes and
                        // failures alike because it comes before the test. A failed report is only
                        // logged and does not stop the checks.
                        var urlCheck = String.Format("{0}PostIdentity?systemname={1}&identifier={2}&component={3}&status=check&message={4}",
                            explorerSettings.WebServerUrl, machineName, explorerSettings.Identifier, checkedComponent, _process.ExitCode);
                        _webServices.DoRequest("request", urlCheck,
                            explorerSettings.HasProxy ? explorerSettings.ProxyServerAndPortLegacy : "",
                            "",
                            explorerSettings.HasProxyAuth ? explorerSettings.ProxyUsername : "",
                            explorerSettings.HasProxyAuth ? explorerSettings.ProxyPasswordEncrypted : "",
                            explorerSettings.IsServiceUser,
                            "",
                            null);
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log.Error(ex);
                    }

                    // The first nonzero exit code ends the method: later components are not
                    // checked and nothing is copied.
                    if (_process.ExitCode != 0)
                    {
                        LoggingService.Log.Debug("Identity ExitCode " + _process.ExitCode);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
                return false;
            }
            // Each pass either sleeps 300 000 ms (five minutes) while the agent runs, or copies. A
            // copy that throws is logged and also waits five minutes, so Update stays blocked here
            // for as long as this takes.
            while (true)
            {
                try
                {
                    var updateSource = new DirectoryInfo(@"./Agent/Update/Extract/");
                    var updateTarget = new DirectoryInfo(@"./Agent/");

                    // The agent is looked up by the bare name SNMPAgent, with no .exe, before
                    // every copy attempt.
                    if (_process.IsRunning(ExplorerAgentName))
                    {
                        LoggingService.Log.Debug(string.Format("Process {0} is running, waiting before replacing ...", ExplorerAgentName));
                        Thread.Sleep(300000);
                    }
                    else
                    {
                        // Copies from Extract into Agent; the source folder itself lies inside the
                        // target.
                        _fileSystem.CopyAll(updateSource, updateTarget);

                        try
                        {
                            // The replace report always names SNMPAgent.exe with message ok,
                            // whichever other files were copied.
                            var urlCheck = String.Format("{0}PostIdentity?systemname={1}&identifier={2}&component={3}&status=replace&message={4}",
                                explorerSettings.WebServerUrl, machineName, explorerSettings.Identifier, component, "ok");
                            _webServices.DoRequest("request", urlCheck,
                                explorerSettings.HasProxy ? explorerSettings.ProxyServerAndPortLegacy : "",
                                "",
                                explorerSettings.HasProxyAuth ? explorerSettings.ProxyUsername : "",
                                explorerSettings.HasProxyAuth ? explorerSettings.ProxyPasswordEncrypted : "",
                                explorerSettings.IsServiceUser,
                                "",
                                null);
                        }
                        catch (Exception ex)
                        {
                            LoggingService.Log.Error(ex);
                        }

                        // Returns true even when the replace report failed.
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LoggingService.Log.Error(ex);
                    Thread.Sleep(300000);
                }
            }
        }

        /// <summary>
        /// Collects known log and config locations into a GUID-named zip in the current directory,
        /// uploads it to SendExplorerLogs and deletes it. It returns true only when everything from
        /// loading settings to the delete runs without throwing. The external log group and the
        /// agent logs each have their own try, so an error there is logged and the zip is still
        /// built. The root *.log and *.config files are added outside those blocks, so an error
        /// there aborts the whole send.
        /// </summary>
        public bool SendServiceLogs()
        {
            var machineName = string.Empty;
            LoggingService.Log.Info("Sending logs...");

            try
            {
                machineName = Environment.MachineName;
            }
            catch (Exception) { LoggingService.Log.Debug("Cannot obtain MachineName."); }

            try
            {
                var explorerSettings = _settingsManager.LoadExplorerSettings();
                // Produces <guid>.zip in the current directory, a new name on every call.
                var destZipName = Guid.NewGuid() + ".zip";

                // create zip log file
                LoggingService.Log.Debug(String.Format("Create zip log file {0}", destZipName));
                // The archive is only written by Save at the end of this block.
                using (var zip = new Ionic.Zip.ZipFile(destZipName))
                {
                    try
                    {
                        // jamc logs
                        if (Directory.Exists(@"C:\Windows\ServiceProfiles\NetworkService\AppData\Local\HP\JAMC"))
                        {
                            // The two install files and the folders below are read only when the
                            // profile folder checked above exists.
                            if (File.Exists(@"C:\Windows\Temp\hp_dcp_install_temp.txt"))
                            {
                                zip.AddFile(@"C:\Windows\Temp\hp_dcp_install_temp.txt", @"Jamc\install");
                            }

                            if (File.Exists(@"C:\Windows\Temp\hp_dcp_install_log.txt"))
                            {
                                zip.AddFile(@"C:\Windows\Temp\hp_dcp_install_log.txt", @"Jamc\install");
                            }

                            // audit
                            if (Directory.Exists(@"C:\Windows\ServiceProfiles\NetworkService\AppData\Local\HP\JAMC\audit"))
                            {
                                // Adds the current *.log files. The next call adds only files
                                // rolled to *.log.<yyyy-MM-dd> carrying yesterday's date, so older
                                // rolled files are left out.
                                zip.AddFiles(Directory.GetFiles(@"C:\Windows\ServiceProfiles\NetworkService\AppData\Local\HP\JAMC\audit", "*.log"), @"Jamc\audit");
                                zip.AddFiles(Directory.GetFiles(@"C:\Windows\ServiceProfiles\NetworkService\AppData\Local\HP\JAMC\audit", string.Format("*.log.{0:yyyy-MM-dd}", DateTime.Today.AddDays(-1))), @"Jamc\audit");
                            }

                            // config
                            if (Directory.Exists(@"C:\Windows\ServiceProfiles\NetworkService\AppData\Local\HP\JAMC\config"))
                            {
                                zip.AddFiles(Directory.GetFiles(@"C:\Windows\ServiceProfiles\NetworkService\AppData\Local\HP\JAMC\config", "*.*"), @"Jamc\config");
                            }

                            // tracing
                            if (Directory.Exists(@"C:\Windows\ServiceProfiles\NetworkService\AppData\Local\HP\JAMC\tracing"))
                            {
                                zip.AddFiles(Directory.GetFiles(@"C:\Windows\ServiceProfiles\NetworkService\AppData\Local\HP\JAMC\tracing", "*.log"), @"Jamc\tracing");
                                zip.AddFiles(Directory.GetFiles(@"C:\Windows\ServiceProfiles\NetworkService\AppData\Local\HP\JAMC\tracing", string.Format("*.log.{0:yyyy-MM-dd}", DateTime.Today.AddDays(-1))), @"Jamc\tracing");

                                if (Directory.Exists(@"C:\Windows\ServiceProfiles\NetworkService\AppData\Local\HP\JAMC\tracing\EAP"))
                                {
                                    zip.AddFiles(Directory.GetFiles(@"C:\Windows\ServiceProfiles\NetworkService\AppData\Local\HP\JAMC\tracing\EAP", "*.log"), @"Jamc\tracing\EAP");
                                }
                            }
                        }

                        // jamc monitor service logs
                        if (Directory.Exists(@"C:\Windows\System32\config\systemprofile\AppData\Local\HP\JamcMonitor"))
                        {
                            // Sits outside the profile-folder check, so it runs even when that
                            // folder is missing.
                            zip.AddFiles(Directory.GetFiles(@"C:\Windows\System32\config\systemprofile\AppData\Local\HP\JamcMonitor", "*.log"), @"JamcMonitor");
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log.Error(ex);
                    }

                    // agent logs
                    try
                    {
                        if (Directory.Exists(@".\Agent"))
                        {
                            if (Directory.Exists(@".\Agent\Log"))
                            {
                                var logDir = new DirectoryInfo(@".\Agent\Log");
                                // Takes agent log files from every subfolder whose last local
                                // write date is yesterday or today; older files are skipped.
                                foreach (var f in logDir.EnumerateFiles("*.*", SearchOption.AllDirectories)
                                    .Where(fi => fi.LastWriteTime.Date >= DateTime.Today.AddDays(-1).Date)
                                    .ToList())
                                {
                                    // Keeps the subfolder relative to Agent\Log, e.g. a file in
                                    // ...\Agent\Log\sub is stored under Agent\Log\sub, one in
                                    // Agent\Log itself under Agent\Log.
                                    zip.AddFile(f.FullName, string.Format(@"Agent\Log\{0}", f.DirectoryName.Substring(logDir.FullName.Length).TrimStart(Path.DirectorySeparatorChar)));
                                }
                            }

                            // Explorer.Jam.console
                            if (Directory.Exists(@".\Agent\Explorer.Jam"))
                            {
                                // Unlike the other groups, these calls give no folder inside the
                                // archive.
                                zip.AddFiles(Directory.GetFiles(@".\Agent\Explorer.Jam", "*.log"));
                                zip.AddFiles(Directory.GetFiles(@".\Agent\Explorer.Jam", "*.config"));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log.Error(ex);
                    }

                    // service logs
                    zip.AddFiles(Directory.GetFiles(@".\", "*.log"));
                    zip.AddFiles(Directory.GetFiles(@".\", "*.config"));

                    // Writes the archive to destZipName; the upload below reads that file back
                    // from disk.
                    zip.Save();
                }

                // send logs
                LoggingService.Log.Debug(String.Format("Zip file created"));
                var boundaryHeader = string.Empty;
                // GetBoundary receives the zip bytes and name. It returns the bytes to send and,
                // through the out parameter, the header value; both go to DoRequest.
                var bytes = Info.GetBoundary(File.ReadAllBytes(destZipName), destZipName, out boundaryHeader);

                var url = string.Format("{0}SendExplorerLogs?systemName={1}&identifier={2}", explorerSettings.WebServerUrl, machineName, explorerSettings.Identifier);

                LoggingService.Log.Debug(string.Format("Requesting to {0}", url));
                // The "uploaddata" request gets the zip name, the header value and the bytes; its
                // result is only logged.
                var result = _webServices.DoRequest("uploaddata", url,
                                    explorerSettings.HasProxy ? explorerSettings.ProxyServerAndPortLegacy : string.Empty,
                                    destZipName,
                                    explorerSettings.HasProxyAuth ? explorerSettings.ProxyUsername : string.Empty,
                                    explorerSettings.HasProxyAuth ? explorerSettings.ProxyPasswordEncrypted : string.Empty,
                                    explorerSettings.IsServiceUser,
                                    boundaryHeader,
                                    bytes);
                LoggingService.Log.Debug(string.Format("Request to {0} returned {1}.", url, result));

                LoggingService.Log.Debug("Logs sent ...");
                // The zip is deleted only on this path; if any step after Save throws, it remains
                // in the current directory.
                File.Delete(destZipName);
                return true;

            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Follows the same flow as SendServiceLogs, with the same zip naming, upload endpoint and
        /// delete-on-success. The difference is that the zip is filled with files from the entire
        /// current directory tree, then the root *.log and *.config files.
        /// </summary>
        public bool SendMe()
        {
            var machineName = string.Empty;
            LoggingService.Log.Info("Sending infos...");

            try
            {
                machineName = Environment.MachineName;
            }
            catch (Exception) { LoggingService.Log.Debug("Cannot obtain MachineName."); }

            try
            {
                var explorerSettings = _settingsManager.LoadExplorerSettings();
                var destZipName = Guid.NewGuid() + ".zip";

                // create zip log file
                LoggingService.Log.Debug(String.Format("Create zip me file {0}", destZipName));
                using (var zip = new Ionic.Zip.ZipFile(destZipName))
                {
                    try
                    {
                        // Resolves to the service's current directory.
                        var agentDirInfo = new DirectoryInfo(@".\");

                        foreach (var f in agentDirInfo.EnumerateFiles("*.*", SearchOption.AllDirectories).ToList())
                        {
                            zip.AddFile(f.FullName);
                        }

                        // Logs sotto directory
                        foreach (var dir in Directory.EnumerateDirectories(agentDirInfo.FullName, "*.*", SearchOption.AllDirectories).ToList())
                        {
                            var logDirInfo = new DirectoryInfo(dir);
                            foreach (var f in logDirInfo.EnumerateFiles("*.*", SearchOption.AllDirectories).ToList())
                            {
                                zip.AddFile(f.FullName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log.Error(ex);
                    }

                    // service logs
                    zip.AddFiles(Directory.GetFiles(@".\", "*.log"));
                    zip.AddFiles(Directory.GetFiles(@".\", "*.config"));

                    // Writes the archive to destZipName before it is read back for the upload.
                    zip.Save();
                }

                // send logs
                LoggingService.Log.Debug(String.Format("Zip file created"));
                var boundaryHeader = string.Empty;
                var bytes = Info.GetBoundary(File.ReadAllBytes(destZipName), destZipName, out boundaryHeader);

                var url = string.Format("{0}SendExplorerLogs?systemName={1}&identifier={2}", explorerSettings.WebServerUrl, machineName, explorerSettings.Identifier);

                LoggingService.Log.Debug(string.Format("Requesting to {0}", url));
                var result = _webServices.DoRequest("uploaddata", url,
                                    explorerSettings.HasProxy ? explorerSettings.ProxyServerAndPortLegacy : string.Empty,
                                    destZipName,
                                    explorerSettings.HasProxyAuth ? explorerSettings.ProxyUsername : string.Empty,
                                    explorerSettings.HasProxyAuth ? explorerSettings.ProxyPasswordEncrypted : string.Empty,
                                    explorerSettings.IsServiceUser,
                                    boundaryHeader,
                                    bytes);
                LoggingService.Log.Debug(string.Format("Request to {0} returned {1}.", url, result));

                LoggingService.Log.Debug("Logs sent ...");
                // As in SendServiceLogs, the zip is removed only after an upload that did not
                // throw.
                File.Delete(destZipName);
                return true;

            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Starts the Explorer.Jam console from Agent\Explorer.Jam with the settings' arguments
        /// plus -r 1 and returns at once. Its exit code is not read, and a settings or start
        /// failure is only logged.
        /// </summary>
        public void RegisterJamc()
        {
            LoggingService.Log.Debug("Try register JAMC.");

            try
            {
                var explorerSettings = _settingsManager.LoadExplorerSettings();
                var args = string.Format("{0} -r 1", explorerSettings.ToExplorerJamArgs());
                var psi = new ProcessStartInfo
                {
                    WorkingDirectory = @"Agent\Explorer.Jam",
                    FileName = string.Format("Agent\\Explorer.Jam\\{0}.exe", ExplorerJamName),
                    Arguments = args,
                    UseShellExecute = false
                };

                _process.Start(psi);
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }
        }

    }
}
