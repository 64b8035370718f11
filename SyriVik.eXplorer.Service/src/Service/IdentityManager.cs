/*
 * Updates the Identity tool in two stages that Update runs in order. DownloadIdentityUpdate clears
 * Update/Extract, fetches the zip package from the configured web server using the configured
 * proxy settings, unpacks it there, and reports success only if nothing threw. ReplaceIdentity
 * then runs the currently installed Identity executable once for each component to check. It posts
 * each exit code to the server and stops at the first non-zero code. Only when every check returns
 * 0 does it copy the extracted tree over the working directory and post a replace status. All
 * paths resolve against the process's current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SyriVik.eXplorer.Configuration;

namespace SyriVik.eXplorer.Service
{
    /// <summary>
    /// Downloads a packaged Identity tool from the web server, has the current Identity tool vet
    /// the new executables and libraries, and only then copies the package over the working
    /// directory.
    /// </summary>
    public class IdentityManager
    {
        private readonly ISettingsManager _settingsManager;
        private readonly IWebServices _webServices;
        private readonly IProcess _process;
        private readonly IFileSystem _fileSystem;
        private readonly IZip _zip;

        public IdentityManager(
            ISettingsManager settingsManager,
            IWebServices webServices,
            IProcess process,
            IFileSystem fileSystem,
            IZip zip)
        {
            _settingsManager = settingsManager;
            _webServices = webServices;
            _process = process;
            _fileSystem = fileSystem;
            _zip = zip;
        }

        /// <summary>
        /// A false result from the download step skips replacement, so a failed download leaves the
        /// installed files as they are.
        /// </summary>
        public void Update()
        {
            if (DownloadIdentityUpdate())
            {
                ReplaceIdentity();
            }
        }

        private bool DownloadIdentityUpdate()
        {
            // If Environment.MachineName throws, the request still goes out with an empty
            // systemname value.
            var systemName = "";
            LoggingService.Log.Info("Downloading Identity Update...");
            try
            {
                systemName = System.Environment.MachineName;
            }
            catch (Exception)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
            }
            try
            {
                // Removing the earlier extraction keeps files from a previous package out of both
                // the trust checks and the copy, since both walk this whole folder.
                if (Directory.Exists("./Update/Extract"))
                {
                    DeleteDirectory("./Update/Extract");
                }

                if (!Directory.Exists("./Update/Extract"))
                {
                    LoggingService.Log.Info("Creating directory Update/Extract...");
                    Directory.CreateDirectory("./Update/Extract");
                }

                var explorerSettings = _settingsManager.LoadExplorerSettings();

                var requestUrl = $"{explorerSettings.WebServerUrl}DownloadIdentityUpdate?systemname={systemName}&identifier={explorerSettings.Identifier}";
                // The zip is saved under Update in the current directory, the same base that the
                // relative Extract paths resolve against.
                var destinationPath = Path.Combine(Path.Combine(Environment.CurrentDirectory, "Update"), "SyriVik.eXplorer.Identity.zip");

                LoggingService.Log.Debug($"Requesting to {requestUrl}.");
                // The return value of DoRequest is not examined. Only an exception, from this call
                // or from extraction, makes the method return false.
                _webServices.DoRequest(
                    action: "downloadfile",
                    requestUrl: requestUrl,
                    proxyServerAndPort: explorerSettings.HasProxy ? explorerSettings.ProxyServerAndPortLegacy : "",
                    fileName: destinationPath,
                    proxyUsername: explorerSettings.HasProxyAuth ? explorerSettings.ProxyUsername : "",
                    proxyPassword: explorerSettings.HasProxyAuth ? explorerSettings.ProxyPasswordEncrypted : "",
                    useServiceCredentials: explorerSettings.IsServiceUser,
                    boundaryHeader: "",
                    bytes: null);

                LoggingService.Log.Debug($"Extracting files ...");
                _zip.ExtractZip(destinationPath, @"./Update/Extract");
                LoggingService.Log.Debug($"DownloadIdentityUpdate returning true ...");
                return true;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Deletes depth-first. Attributes are reset so read-only files can be deleted, subfolders
        /// are emptied recursively, and only then is the empty folder removed non-recursively. Any
        /// exception propagates to the caller.
        /// </summary>
        public static void DeleteDirectory(string targetDir)
        {
            var files = Directory.GetFiles(targetDir);
            var dirs = Directory.GetDirectories(targetDir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(targetDir, false);
        }

        private void ReplaceIdentity()
        {
            LoggingService.Log.Info("Replacing Identity ...");
            // If loading settings throws, explorerSettings stays null. Its first use below then
            // throws, and the catch after the checks logs that and returns without copying.
            ExplorerSettings explorerSettings = null;
            var systemName = "";
            // This name always heads the list of components to check, whether or not the extracted
            // package holds it.
            const string component = "SyriVik.eXplorer.Identity.exe";
            try
            {
                explorerSettings = _settingsManager.LoadExplorerSettings();
                systemName = System.Environment.MachineName;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
                LoggingService.Log.Error(ex);
            }
            try
            {
                // The identity program and every other executable and library that CopyAll below
                // copies are trust-checked first.
                var extract = new DirectoryInfo(@"Update\Extract");
                // Components are paths relative to the extract folder. With the folder at
                // C:\svc\Update\Extract, the file C:\svc\Update\Extract\lib\a.dll becomes
                // lib\a.dll. Extensions match .exe and .dll case-insensitively. Distinct drops a
                // top-level extracted Identity executable, because its relative path equals the
                // first entry.
                foreach (var checkedComponent in new[] { component }.Concat(extract.GetFiles("*.*", SearchOption.AllDirectories)
                    .Where(f => f.Extension.Equals(".exe", StringComparison.OrdinalIgnoreCase) || f.Extension.Equals(".dll", StringComparison.OrdinalIgnoreCase))
                    .Select(f => f.FullName.Substring(extract.FullName.Length + 1))).Distinct())
                {
                    // The vetting is done by the Identity executable already in the working
                    // directory. It receives the candidate's path under Update\Extract and the
                    // arguments built from settings.
                    var processStartInfo = new ProcessStartInfo
                    {
                        WorkingDirectory = ".",
                        FileName = "SyriVik.eXplorer.Identity.exe",
                        Arguments = @"trustexecutable Update\Extract\" + checkedComponent + " " + explorerSettings.ToIdentityArgs(),
                        UseShellExecute = false,
                    };
                    _process.Start(processStartInfo);
                    // Waits at most 30 seconds (30 * 1000 ms) for the check before its exit code
                    // is read.
                    _process.WaitForExit(30 * 1000);

                    try
                    {
                        // The exit code is posted as the message with status=check for every
                        // component, whether it passed or failed. A failed post is only logged and
                        // does not stop the checks.
                        var requestUrl = $"{explorerSettings.WebServerUrl}PostIdentity?systemname={systemName}&identifier={explorerSettings.Identifier}&component={checkedComponent}&status=check&message={_process.ExitCode}";
                        _webServices.DoRequest(
                            action: "request",
                            requestUrl: requestUrl,
                            proxyServerAndPort: explorerSettings.HasProxy ? explorerSettings.ProxyServerAndPortLegacy : "",
                            fileName: "",
                            proxyUsername: explorerSettings.HasProxyAuth ? explorerSettings.ProxyUsername : "",
                            proxyPassword: explorerSettings.HasProxyAuth ? explorerSettings.ProxyPasswordEncrypted : "",
                            useServiceCredentials: explorerSettings.IsServiceUser,
                            boundaryHeader: "",
                            bytes: null
                            );
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log.Error(ex);
                    }

                    // Any non-zero exit code ends the update here and leaves the working directory
                    // untouched, even when earlier components passed.
                    if (_process.ExitCode != 0)
                    {
                        LoggingService.Log.Debug($"Identity ExitCode {_process.ExitCode}");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
                return;
            }

            try
            {
                var sourceDirectory = new DirectoryInfo(@"./Update/Extract/");
                var destDirectory = new DirectoryInfo(@".");
                // Reached only after every component returned 0. Extracted files overwrite their
                // counterparts, including the Identity executable that did the checks. Files that
                // exist only in the destination stay.
                _fileSystem.CopyAll(sourceDirectory, destDirectory);

                try
                {
                    // Posted once, under the Identity component name, and only after CopyAll
                    // returned without throwing.
                    var requestUrl = $"{explorerSettings.WebServerUrl}PostIdentity?systemname={systemName}&identifier={explorerSettings.Identifier}&component={component}&status=replace&message=ok";
                    _webServices.DoRequest(
                        action: "request",
                        requestUrl: requestUrl,
                        proxyServerAndPort: explorerSettings.HasProxy ? explorerSettings.ProxyServerAndPortLegacy : "",
                        fileName: "",
                        proxyUsername: explorerSettings.HasProxyAuth ? explorerSettings.ProxyUsername : "",
                        proxyPassword: explorerSettings.HasProxyAuth ? explorerSettings.ProxyPasswordEncrypted : "",
                        useServiceCredentials: explorerSettings.IsServiceUser,
                        boundaryHeader: "",
                        bytes: null
                        );
                }
                catch (Exception ex)
                {
                    LoggingService.Log.Error(ex);
                }

            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
                // A copy failure is logged and then blocks the calling thread for 300 seconds
                // before returning. Files copied before the failure stay in place, and no replace
                // status is posted.
                Thread.Sleep(300*1000);
            }
        }

    }
}
