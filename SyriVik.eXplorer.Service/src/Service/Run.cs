/*
 * Runs one polling cycle against the server. It loads the settings and gathers the machine name
 * and whether the agent process is running. When CheckJamc is set it also reads the Jamc connector
 * state, registering the connector first if it reports NotRegistered. These values go to
 * GetRunInfo, whose response is parsed into a RunInfo that updates PollingIntervalInMinutes and
 * CheckJamc. If that RunInfo is valid, the flagged maintenance tasks run in a fixed order,
 * followed by Execute, which writes input files into the Agent folder and launches the agent once
 * per command argument. A CheckJamc set by one response takes effect only on the next call.
 */
using System;
using System.IO;
using SyriVik.eXplorer.Configuration;
using SyriVik.eXplorer.Service.Modules;
using SyriVik.eXplorer.Service.Modules.Jamc;
using SyriVik.eXplorer.Service.Modules.Jamc.Dtos;
using SyriVik.eXplorer.Service.Modules.RemoteApiProxy.Dtos;
using ConnectorState = SyriVik.eXplorer.Service.Modules.Jamc.Dtos.ConnectorState;
using BaseResponse = SyriVik.eXplorer.Service.Modules.RemoteApiProxy.Dtos.BaseResponse;

namespace SyriVik.eXplorer.Service
{
    /// <summary>
    /// Carries state from one cycle to the next, updated from each server response.
    /// </summary>
    public class Run
    {
        private readonly ISettingsManager _settingsManager;
        private readonly IWebServices _webServices;
        private readonly IProcess _process;
        private readonly IFileSystem _fileSystem;
        private readonly IZip _zip;

		/// <summary>
		/// Starts at the settings default and is replaced whenever a parsed response carries a
		/// polling interval.
		/// </summary>
		public int PollingIntervalInMinutes { get; set; }

        /// <summary>
        /// Copied from the last valid RunInfo; keeps its previous value when the response is
        /// missing or invalid.
        /// </summary>
        public bool HasUpdateService { get; set; }

        public string InstallerJAMCUrl { get; set; }

        public string JAMCExeName { get; set; }

        /// <summary>
        /// The process name passed to IsRunning. The executable that Execute launches is named by
        /// ExplorerManager.ExplorerAgentName instead.
        /// </summary>
        public static String ExplorerAgentName = "SNMPAgent";

        /// <summary>
        /// Turned on by a response with HasCheckJamc. This class never turns it back off, so once
        /// set, every later cycle checks the Jamc state.
        /// </summary>
        public bool CheckJamc { get; internal set; }

        public Run(ISettingsManager settingsManager, IWebServices webServices, IProcess process, IFileSystem fileSystem, IZip zip)
        {
            if (settingsManager == null)
            {
                LoggingService.Log.Error("settingsManager cannot be null.");
            }
            if (webServices == null)
            {
                LoggingService.Log.Error("webServices cannot be null.");
            }
            if (process == null)
            {
                LoggingService.Log.Error("process cannot be null.");
            }

            _settingsManager = settingsManager;
            _webServices = webServices;
            _process = process;
            // _fileSystem writes the agent input files in Execute; _zip is only handed on to
            // JamcManager.
            _fileSystem = fileSystem;
            _zip = zip;

			PollingIntervalInMinutes = ExplorerSettings.DefaultPollingIntervalInMinutes;
        }

        public void RequestAndExecute()
        {
            RunInfo runInfo = null;

            // Settings are loaded at the start of every cycle rather than kept in a field.
            var settings = _settingsManager.LoadExplorerSettings();

            // Without a customer nothing is requested. The Jamc registration below also indexes
            // Customers[0], which needs at least one entry.
            if (settings.Customers.Count == 0)
            {
                LoggingService.Log.Warn("No customer found in settings.");
                return;
            }

            string systemName = "";

            try
            {
                // If the machine name is unavailable, systemname is sent empty.
                systemName = Environment.MachineName;
            }
            catch (Exception)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
            }

            // 0 is sent as jamcstatus when CheckJamc is off or the Jamc check throws before a
            // status is assigned.
            int jamcStatus = 0;
            bool agentIsRunning = false;

            try
            {
                // A failure leaves agentIsRunning false, so the server is told the agent is not
                // running.
                agentIsRunning = _process.IsRunning(ExplorerAgentName);
            }
            catch (Exception)
            {
                LoggingService.Log.Debug("Cannot check if Agent is running.");
            }

            if (CheckJamc)
            {
                try
                {
                    var jam = new JamcService();
                    ConnectorState state = jam.CheckApiState();

                    // Status text and enum name are both lowercased before comparing, so
                    // "NOTREGISTERED" also matches NotRegistered.
                    if (state.Status.ToLower() == JamcHelper.ExplorerDataJamStatusEnum.NotRegistered.ToString().ToLower())
                    {
                        try
                        {
                            // The registration key is requested for the first customer only.
                            var jamcRegistrationKeyUrl = string.Format("{0}GetJamcRegistrationKey?explorerDataIdentifier={1}&customerCode={2}", settings.WebServerUrl, settings.Identifier, settings.Customers[0]);
                            LoggingService.Log.Debug(string.Format("Requesting to {0}", jamcRegistrationKeyUrl));
                            BaseResponse response = JsonHelper.Deserialize<BaseResponse>(_webServices.DoRequest("request",
                                                                    jamcRegistrationKeyUrl,
                                                                    settings.HasProxy ? settings.ProxyServerAndPortLegacy : "",
                                                                    "",
                                                                    settings.HasProxyAuth ? settings.ProxyUsername : "",
                                                                    settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "",
                                                                    settings.IsServiceUser,
                                                                    "",
                                                                    null));
                            // An invalid response throws into the catch below, which logs at Debug
                            // and keeps the state read earlier.
                            if (!response.IsValid)
                            {
                                throw new InvalidDataException(string.Format("Requesting to {0} return IsValid = false", jamcRegistrationKeyUrl));
                            }
                            var apiKey = response.ReturnValue;
                            // Here the proxy host and port are passed separately, unlike the
                            // combined legacy string used for server requests. The credentials
                            // follow IsProxyAccount rather than HasProxyAuth.
                            var connector =
                                jam.RegisterJamc(apiKey, settings.HasProxy ? settings.ProxyServer : null, settings.ProxyPort,
                                                 settings.IsProxyAccount ? settings.ProxyUsername : null,
                                                 settings.IsProxyAccount ? settings.ProxyPassword : null);

                            // A null connector skips the report, and state keeps the NotRegistered
                            // value read earlier.
                            if (connector != null)
                            {
                                var updateUrl = string.Format("{0}UpdateJamcRegistration?explorerDataIdentifier={1}&customerCode={2}", settings.WebServerUrl, settings.Identifier, settings.Customers[0]);
                                var registrationRequest = new UploadRegistrationRequest
                                                              {
                                                                  CustomerCode = settings.Customers[0],
                                                                  ExplorerDataIdentifier = settings.Identifier,
                                                                  ConnectorId = connector.ConnectorId,
                                                                  ApiKey = CryptoHelper.EncryptStringAES(connector.ApiKey),
                                                                  Version = connector.Version
                                                              };
                                // The connector's API key was encrypted with CryptoHelper before
                                // serialization. The JSON is sent as raw bytes with an
                                // application/json content type in place of a multipart boundary.
                                var serializedData = JsonHelper.Serialize(registrationRequest);
                                byte[] bytes = new System.Text.ASCIIEncoding().GetBytes(serializedData);
                                LoggingService.Log.Debug(String.Format("Requesting to {0}", updateUrl));
                                var updateResponse = JsonHelper.Deserialize<BaseResponse>(_webServices.DoRequest("uploaddata",
                                                                       updateUrl,
                                                                       settings.HasProxy ? settings.ProxyServerAndPortLegacy : "",
                                                                       "",
                                                                       settings.HasProxyAuth ? settings.ProxyUsername : "",
                                                                       settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "",
                                                                       settings.IsServiceUser,
                                                                       "application/json",
                                                                       bytes));
                                if (!updateResponse.IsValid)
                                {
                                    throw new InvalidDataException(string.Format("Requesting to {0} return IsValid = false", updateUrl));
                                }
                                // The state is read again so that the status sent below reflects
                                // the new registration.
                                state = jam.CheckApiState();
                            }

                        }
                        catch (Exception ex)
                        {
                            LoggingService.Log.Debug(@"Error during Jamc registration", ex);
                        }
                    }

                    // OK is mapped directly. Any other status text goes through Enum.TryParse by
                    // member name, and the resulting enum's integer value is sent.
                    if (state.Status.ToLower() == JamcHelper.ExplorerDataJamStatusEnum.OK.ToString().ToLower())
                        jamcStatus = (int)JamcHelper.ExplorerDataJamStatusEnum.OK;
                    else
                    {
                        JamcHelper.ExplorerDataJamStatusEnum jamcStatusN = JamcHelper.ExplorerDataJamStatusEnum.Unknown;
                        Enum.TryParse(state.Status, out jamcStatusN);
                        jamcStatus = (int)jamcStatusN;
                    }
                }
                catch (Exception ex)
                {
                    // Any Jamc failure is logged at Debug only, and the cycle continues to
                    // GetRunInfo.
                    LoggingService.Log.Debug("Cannot run explorer Jam.", ex);
                }
            }

            try
            {
                // jamcstatus is sent as the enum's integer, and agentisrunning as bool.ToString,
                // so a running agent gives "True" and a stopped one "False". The customers value
                // is whatever ToPipedString produces from the list.
                var url = string.Format("{0}GetRunInfo?systemname={1}&identifier={2}&customers={3}&pollinginterval={4}&jamcstatus={5}&agentisrunning={6}", 
                    settings.WebServerUrl,
                    systemName,
                    settings.Identifier,
                    settings.Customers.ToPipedString(),
                    settings.PollingInterval,
                    jamcStatus,
                    agentIsRunning.ToString());

                LoggingService.Log.Debug(String.Format("Requesting to {0}", url));

                var result = _webServices.DoRequest("request", url,
                    settings.HasProxy ? settings.ProxyServerAndPortLegacy : "",
                    "",
                    settings.HasProxyAuth ? settings.ProxyUsername : "",
                    settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "",
                    settings.IsServiceUser,
                    "",
                    null);

                // A response containing "InstallJAMC" is not written to the debug log; every other
                // response, including an empty one, is.
                if (String.IsNullOrEmpty(result) || !result.Contains("InstallJAMC"))
                {
                    LoggingService.Log.Debug(String.Format("Request to {0} returned {1}.", url, result));
                }

                if (!String.IsNullOrEmpty(result))
                {
                    try
                    {
                        // runInfo is assigned before Deserialize runs, so a parse failure still
                        // leaves a non-null, partly filled object. The IsValid check below decides
                        // whether it is acted on.
                        runInfo = new RunInfo();
                        runInfo.Deserialize(result);

						// The polling interval and CheckJamc are applied as soon as parsing
						// succeeds, even if the RunInfo later turns out to be invalid.
						if (runInfo.HasPollingInterval)
						{
							PollingIntervalInMinutes = runInfo.PollingInterval;
						}

						if (runInfo.HasCheckJamc)
						{
							CheckJamc = true;
						}
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed GetRunInfo request ends the cycle, so no task or command runs.
                LoggingService.Log.Error(ex);
                return;
            }

            // runInfo is still null here when the response was empty.
            if (runInfo != null && runInfo.IsValid)
            {
                HasUpdateService = runInfo.HasUpdateService;

                // These tasks run in this fixed order, each with freshly built dependencies. The
                // flags are independent, so one response can trigger several tasks.
                if (runInfo.HasUpdateAgent)
                {
                    LoggingService.Log.Info("Updating agent...");
                    var explorerManager = new ExplorerManager(new SettingsManager(), new WebServices(), new Process(), new FileSystem(), new Zip());
                    explorerManager.Update();
                }

                if (runInfo.HasUpdateIdentity)
                {
                    LoggingService.Log.Info("Updating Identity...");
                    var identityManager = new IdentityManager(new SettingsManager(), new WebServices(), new Process(), new FileSystem(), new Zip());
                    identityManager.Update();
                }

                if (runInfo.SendServiceLogs)
                {
                    LoggingService.Log.Info("Sending service's logs...");
                    var explorerManager = new ExplorerManager(new SettingsManager(), new WebServices(), new Process(), new FileSystem(), new Zip());
                    explorerManager.SendServiceLogs();
                }

                if (runInfo.SendNetworkDiscovery)
                {
                    LoggingService.Log.Info("Sending NetworkDiscovery...");
                    var networkDiscovery = new NetworkDiscovery(new SettingsManager(), new Network(), new WebServices());
                    networkDiscovery.UploadNetworkInfo();
                }

                if (runInfo.SendInfo)
                {
                    LoggingService.Log.Info("Sending Info...");
                    var info = new Info(new SettingsManager(), new Network(), new WebServices());
                    info.UploadInfo();
                }

				if (runInfo.CheckUrls)
				{
					LoggingService.Log.Info("Checking urls...");
					var info = new Info(new SettingsManager(), new Network(), new WebServices());
					info.CheckUrls();
				}

                // The Jamc actions reuse the injected web services, process and zip instead of new
                // instances.
                if (runInfo.HasInstallJamc)
                {
                    LoggingService.Log.Info("InstallJamc ...");
                    var jamcManager = new JamcManager(new SettingsManager(), _webServices, _process, new FileSystem(), _zip);
                    jamcManager.DownloadAndExecute(JamcManager.JamcAction.Install);
                }

                if (runInfo.HasUninstallJamc)
                {
                    LoggingService.Log.Info("UninstallJamc ...");
                    var jamcManager = new JamcManager(new SettingsManager(), _webServices, _process, new FileSystem(), _zip);
                    jamcManager.DownloadAndExecute(JamcManager.JamcAction.Uninstall);
                }

                if (runInfo.HasRestartJamc)
                {
                    LoggingService.Log.Info("RestartJamc ...");
                    var jamcManager = new JamcManager(new SettingsManager(), _webServices, _process, new FileSystem(), _zip);
                    jamcManager.DownloadAndExecute(JamcManager.JamcAction.Restart);
                }

                if (runInfo.MoveToMps)
                {
                    LoggingService.Log.Info("MoveToMps ...");
                    // SelfUpdate also receives the injected _webServices and _process.
                    var update = new SelfUpdate(new SettingsManager(), _webServices, _process);
                    update.MoveToMps();
                }

                if (runInfo.MoveToHpac)
                {
                    LoggingService.Log.Info("MoveToHpac ...");
                    var update = new SelfUpdate(new SettingsManager(), _webServices, _process);
                    update.MoveToHpac();
                }

                if (runInfo.SendMe)
                {
                    LoggingService.Log.Info("Sending service's infos...");
                    var explorerManager = new ExplorerManager(new SettingsManager(), new WebServices(), new Process(), new FileSystem(), new Zip());
                    explorerManager.SendMe();
                }
                
                // Agent commands run last, after every maintenance task above has returned.
                Execute(runInfo, settings);
            }
        }

        /// <summary>
        /// Launches the agent once per command argument. A command carries either browser commands,
        /// passed in an XML file, or an IP list, passed in a def file with optional overrides and
        /// exclusions files. Each file gets a GUID name inside the Agent folder. A failure writing
        /// the browser or def file, or while starting the process, is logged and the loop moves on
        /// to the next command.
        /// </summary>
        private void Execute(RunInfo runInfo, ExplorerSettings explorerSettings)
        {
            foreach (var commandArgument in runInfo.CommandArguments)
            {
                try
                {
                    var arg = "";
                    System.Diagnostics.ProcessStartInfo processStartInfo;

                    if (commandArgument.BrowserCommands != null)
                    {
                        // Files are created under Agent\ but passed to the agent by bare name,
                        // because the agent starts with Agent as its working directory.
                        var browserCommandFileName = String.Format("{0}.xml", Guid.NewGuid().ToString("D"));
                        try
                        {
                            CreateFile(String.Format("Agent\\{0}", browserCommandFileName),
                                         commandArgument.BrowserCommands);
                        }
                        catch (Exception ex)
                        {
                            LoggingService.Log.Error(String.Format("Unable to create browser command file for {0}.", commandArgument.CommandLine));
                            LoggingService.Log.Error(ex);
                            continue;
                        }
                        // The argument is the command line, a colon, the file name and a trailing
                        // space, for example "CommandLine:<guid>.xml ".
                        arg = String.Format("{0}:{1} ", commandArgument.CommandLine, browserCommandFileName);
                    }
                    else
                    {
                        var defFileName = String.Format("{0}.def", Guid.NewGuid().ToString("D"));
                        try
                        {
                            CreateDefFile(String.Format("Agent\\{0}", defFileName), commandArgument);
                        }
                        catch (Exception ex)
                        {
                            LoggingService.Log.Error(String.Format("Unable to create def file for {0}.", commandArgument.CommandLine));
                            LoggingService.Log.Error(ex);
                            continue;
                        }

                        // Builds "<CommandLine> <agent args from settings> -D:<guid>.def
                        // -sid:<Identifier>". The agent args come from ToAgentArgs.
                        arg += String.Format("{0} {1} -D:{2} -sid:{3}", commandArgument.CommandLine, explorerSettings.ToAgentArgs(),
                                            defFileName, explorerSettings.Identifier);
                        
                        if (commandArgument.HasOverrides && !String.IsNullOrEmpty(commandArgument.Overrides))
                        {
                            // Any "-activateoverridesfile:yes" already in the arguments is
                            // removed, and a switch naming the generated file is appended, for
                            // example " -activateoverridesfile:<guid>.overrides.txt".
                            arg = arg.Replace("-activateoverridesfile:yes", "");

                            var overridesFileName = String.Format("{0}.overrides.txt", Guid.NewGuid().ToString("D"));
                            try
                            {
                                CreateOverridesFile(String.Format("Agent\\{0}", overridesFileName), commandArgument);
                            }
                            catch (Exception ex)
                            {
                                LoggingService.Log.Error(String.Format("Unable to create overrides file for {0}.", commandArgument.CommandLine));
                                LoggingService.Log.Error(ex);
                                return;
                            }

                            arg += String.Format(" -activateoverridesfile:{0}", overridesFileName);
                        }

                        if (commandArgument.HasExclusions && !String.IsNullOrEmpty(commandArgument.Exclusions))
                        {
                            // The same substitution for exclusions: the yes flag is removed and
                            // the appended switch points at the generated exclusions file.
                            arg = arg.Replace("-activateexclusionsfile:yes", "");

                            var exclusionsFileName = String.Format("{0}.exclusions.txt", Guid.NewGuid().ToString("D"));
                            try
                            {
                                CreateExclusionsFile(String.Format("Agent\\{0}", exclusionsFileName), commandArgument);
                            }
                            catch (Exception ex)
                            {
                                LoggingService.Log.Error(String.Format("Unable to create exclusions file for {0}.", commandArgument.CommandLine));
                                LoggingService.Log.Error(ex);
                                return;
                            }

                            arg += String.Format(" -activateexclusionsfile:{0}", exclusionsFileName);
                        }
                    }
                    

                    // FileName keeps the Agent\ prefix because, with UseShellExecute false,
                    // WorkingDirectory is not used to locate the executable. The path therefore
                    // resolves against the service's current directory, which Program sets to the
                    // executable folder.
                    processStartInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        WorkingDirectory = "Agent",
                        FileName = String.Format("Agent\\{0}.exe", ExplorerManager.ExplorerAgentName),
                        Arguments = arg,
                        UseShellExecute = false
                    };
                    

                    LoggingService.Log.Debug(String.Format("Running {0} {1}", processStartInfo.FileName, arg));
                    // The Process wrapper keeps only the most recent start, so after this loop its
                    // ExitCode refers to the last command launched.
                    _process.Start(processStartInfo);
                }
                catch (Exception ex)
                {
                    LoggingService.Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// The writer is disposed before the agent starts, so the content is flushed to disk before
        /// the agent reads it. WriteLine leaves a trailing newline.
        /// </summary>
        private void CreateFile(string fileName, string content)
        {
            using (var textWriter = _fileSystem.CreateText(fileName))
            {
                textWriter.WriteLine(content);
            }
        }

        /// <summary>
        /// Writes one IP entry per line, in list order; an empty list gives an empty def file.
        /// </summary>
        private void CreateDefFile(string defFileName, CommandArgument commandArgument)
        {
            using (var textWriter = _fileSystem.CreateText(defFileName))
            {
                foreach (var s in commandArgument.IpList)
                {
                    textWriter.WriteLine(s);
                }
            }
        }

        /// <summary>
        /// The overrides text is written as one block followed by a newline.
        /// </summary>
        private void CreateOverridesFile(string overridesFileName, CommandArgument commandArgument)
        {
            using (var textWriter = _fileSystem.CreateText(overridesFileName))
            {
                textWriter.WriteLine(commandArgument.Overrides);
            }
        }

        /// <summary>
        /// The exclusions text is written the same way as the overrides file.
        /// </summary>
        private void CreateExclusionsFile(string exclusionsFileName, CommandArgument commandArgument)
        {
            using (var textWriter = _fileSystem.CreateText(exclusionsFileName))
            {
                textWriter.WriteLine(commandArgument.Exclusions);
            }
        }
    }
}
