/*
 * Runs one pass of a console job that links a local connector service to a portal, which the code
 * calls MPS. It parses options, applies tuning fields packed into the version option, and sets up
 * both services. It then reads the connector's state, gets or performs a registration, sets
 * authentication, and handles an upgrade or auto-update request. Finally it loads the printer
 * list, refreshes its counters from the connector, and uploads the printers with the connector
 * state to the portal. The services sit in static fields that every helper shares. The process
 * exit code is the integer value of the final connector status.
 */
using CommandLine;
using Explorer.Jam.Model;
using Explorer.Jam.Service;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Explorer.Jam.Console
{
    public class Program
    {
        private static readonly ILog _trace = LogManager.GetLogger("TraceAppender");
        /// <summary>
        /// One configuration instance is shared by both services. The portal step reads its ApiKey
        /// as a fallback, and the version parsing writes the API timeout into it.
        /// </summary>
        private static readonly ILocalConfiguration _configuration = new LocalConfiguration();
        /// <summary>
        /// Passed as the first argument when the connector service is set up.
        /// </summary>
        private static readonly string IsvApiKey = "IsvApiKey01234567890123456789012";
        /// <summary>
        /// Assigned by the testable Main overload before any helper runs. Every helper reads these
        /// fields, so they must not be used before that assignment.
        /// </summary>
        private static IJamcService _serviceJamc;
        private static IMpsService _serviceMps;

        public static void Main(string[] args)
        {
            // setup the log configuration
            XmlConfigurator.Configure();
            // Arguments go through MaskSecrets before logging, so a proxy password never reaches
            // the trace log.
            _trace.DebugFormat("Program (version: {0}) started with parameters: {1}", Assembly.GetExecutingAssembly().GetName().Version, JsonConvert.SerializeObject(MaskSecrets(args)));

            var mpsService = new MpsService();

            // Real services are created here. Tests can call the overload directly with
            // substitutes.
            var majorCode = Main(new JamcService(), mpsService, args);

            _trace.DebugFormat("Program ended with code: {0}", majorCode);

            // The status code becomes the process exit code. A run stopped by bad parameters exits
            // with 0.
            System.Environment.Exit(majorCode);
        }

        /// <summary>
        /// Returns an exit code equal to the integer value of the final status. An unparsable
        /// status string maps to UnknownStatus, and invalid parameters return 0. The steps depend
        /// on each other's results and must stay in this order.
        /// </summary>
        public static int Main(IJamcService serviceJamc, IMpsService serviceMps, string[] args)
        {
            _serviceJamc = serviceJamc;
            _serviceMps = serviceMps;

            var proxyInfo = new ProxyInfo();
            var explorerDataIdentifier = string.Empty;
            var customerCode = string.Empty;
            var jamcVersion = string.Empty;
            var configItems = string.Empty;
            var jamcTimeout = string.Empty;
            var logsLevel = string.Empty;
            var baseMpsApiUri = string.Empty;
            var sendLogs = false;
            var onlyRegistration = false;
            var jamcRegKey = string.Empty;
            var jamcApiKey = string.Empty;
            int? connectorId = null;

            // True here means the parameters were rejected and already logged, so nothing else
            // runs.
            if (CheckProgramParameters(args, ref proxyInfo, ref explorerDataIdentifier, ref customerCode, ref jamcVersion, ref configItems, ref jamcTimeout, ref logsLevel, ref sendLogs, ref baseMpsApiUri, ref onlyRegistration))
            {
                return 0;
            }

            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var lastWriteTime = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);

            // Must run before the services are set up, because it can change the API timeout in
            // the shared configuration that both services receive.
            CheckVersionParameters(_configuration, jamcVersion, ref configItems, ref jamcTimeout, ref logsLevel, ref sendLogs);

            // The version string sent to the portal is the assembly version, then " - ", then the
            // assembly file's last write time in yyyy-MM-dd HH:mm:ss with invariant culture.
            _serviceMps.Setup(customerCode, explorerDataIdentifier, _trace, _configuration, proxyInfo, currentVersion + " - " + string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss}", lastWriteTime), baseMpsApiUri);
            _serviceJamc.Setup(IsvApiKey, proxyInfo, _trace, _configuration);

            ConnectorState connectorState = null;

            // An empty level leaves the level set by the log4net configuration unchanged.
            SetLogLevel(logsLevel);

            // Always leaves connectorState non-null, because CheckState creates it before any call
            // that could fail.
            CheckState(ref connectorState);

            if (onlyRegistration)
            {
                // In registration-only mode, only a connector whose status is
                // RunningAsUserWithoutSecureValuesOnRegKey goes on to register. Any other status
                // ends the run here with that status as the code. The comparison ignores case.
                if (connectorState.Status.ToLower() != ExplorerDataJamStatusEnum.RunningAsUserWithoutSecureValuesOnRegKey.ToString().ToLower())
                {
                    ExplorerDataJamStatusEnum status;
                    if (Enum.TryParse(connectorState.Status, out status) == false)
                    {
                        status = ExplorerDataJamStatusEnum.UnknownStatus;
                    }
                    return (int)status;
                }
            }

            // False means the portal call threw, and it sends the run to the early upload below
            // without a registration check.
            var getParams = GetExplorerJamParametersFromPortal(ref jamcRegKey, ref jamcApiKey, ref connectorId);

            var registrationDone = false;

            if (getParams)
            {
                // Runs only when the portal call succeeded. Its result replaces getParams, so a
                // failed or missing registration also takes the early exit path.
                getParams = CheckRegistration(ref connectorState, ref jamcRegKey, ref jamcApiKey, ref connectorId, ref registrationDone);
            }

            IList<DeviceIdentifier> hpPrinters = new List<DeviceIdentifier>();

            // go through setting up the connector - in certain cases we stop - e.g. if registration fails or we are in the middle of changing the jamc configuration.
            if ((onlyRegistration && registrationDone) || getParams == false)
            {
                // The list is still empty on this path, so only the connector state and connector
                // id reach the portal.
                UploadJamcCountersToMps(hpPrinters, connectorState, connectorId);

                ExplorerDataJamStatusEnum status;
                if (Enum.TryParse(connectorState.Status, out status) == false)
                {
                    status = ExplorerDataJamStatusEnum.UnknownStatus;
                }

                return (int)status;
            }

            ExplorerDataJamStatusEnum statusNoError;
            if (Enum.TryParse(connectorState.Status, out statusNoError) == false)
            {
                statusNoError = ExplorerDataJamStatusEnum.UnknownStatus;
            }

            if (SetAuthentication(jamcRegKey, jamcApiKey))
            {
                return (int)statusNoError;
            }

            // Auto-update on or off, or an upgrade, from the version option's first field; the
            // connector calls need the API key set above. True means the requested call failed.
            if (CheckNeedToBeUpgraded(connectorState, jamcVersion))
            {
                return (int)statusNoError;
            }

            // True means the printer list could not be loaded, so the run ends without uploading
            // anything.
            if (LoadHpPrintersFromCsv(ref hpPrinters))
            {
                return (int)statusNoError;
            }


            // only connect printers to jamc api if there are any printers
            if (hpPrinters.Count > 0)
            {
                LoadCountersFromJamc(hpPrinters, configItems);
            }

            // Runs even when there are no printers or the counter refresh failed, so the portal
            // always receives the current connector state on this path.
            UploadJamcCountersToMps(hpPrinters, connectorState, connectorId);

            return (int)statusNoError;
        }

        
        /// <summary>
        /// Gets the registration stored on the portal. It returns true with the keys left empty
        /// when the portal has no registration or no RegKey, and lets CheckRegistration judge that
        /// case. When the portal has a RegKey but no ApiKey, the ApiKey comes from the local
        /// configuration and is written back to the portal. Any exception is reported to the portal
        /// and gives false.
        /// </summary>
        private static bool GetExplorerJamParametersFromPortal(ref string jamcRegKey, ref string jamcApiKey, ref int? connectorId)
        {
            try
            {
                var initSettings = _serviceMps.GetJamcRegistration();

                if (initSettings == null || initSettings.RegKey == null)
                {
                    return true;
                }

                // RegKey is read through .Value, so it is a nullable value that was already
                // checked for null just above.
                jamcRegKey = (initSettings.RegKey != null ? initSettings.RegKey.Value.ToString() : null);
                connectorId = initSettings.ConnectorId;

                var updateNeeded = false;

                if (string.IsNullOrEmpty(initSettings.ApiKey))
                {
                    updateNeeded = true;
                    jamcApiKey = _configuration.ApiKey;
                }
                else
                {
                    jamcApiKey = initSettings.ApiKey;
                }

                if (updateNeeded)
                {
                    // The RegKey string is parsed back into a Guid here, so it round-trips the
                    // value that was read above.
                    _serviceMps.UpdateJamcRegistration(new Model.Connector
                    {
                        ApiKey = jamcApiKey,
                        RegKey = new Guid(jamcRegKey)
                    });
                }

                return true;
            }
            catch (Exception ex)
            {
                _serviceMps.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. For example, "debug" matches no case and leaves
        /// the level as it was, but the repository still raises its configuration-changed event.
        /// </summary>
        private static void SetLogLevel(string logsLevel)
        {
            if (!string.IsNullOrEmpty(logsLevel))
            {
                switch (logsLevel)
                {
                    case "DEBUG":
                        ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level = log4net.Core.Level.Debug;
                        break;
                    case "INFO":
                        ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level = log4net.Core.Level.Info;
                        break;
                    case "ERROR":
                        ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level = log4net.Core.Level.Error;
                        break;
                    default:
                        break;
                }

                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns true when the run must stop. That happens when the parser recorded errors, when
        /// a proxy host is given without a port that parses to a non-zero integer, or when a proxy
        /// host and username are given without a password. On success it copies the parsed values
        /// into the ref arguments and derives the proxy flags.
        /// </summary>
        private static bool CheckProgramParameters(string[] args, ref ProxyInfo proxyInfo, ref string explorerDataIdentifier, ref string customerCode, ref string jamcVersion, ref string configItems, ref string jamcTimeout, ref string logsLevel, ref bool sendLogs, ref string baseMpsApiUri, ref bool onlyRegistration)
        {
            var options = new Options();
            _trace.DebugFormat("Parsing parameters");

            if (Parser.Default.ParseArguments(args, options))
            {
                _trace.DebugFormat("Successfully parsed parameters");
                // Values are available here
                explorerDataIdentifier = options.ExplorerDataIdentifier;
                customerCode = options.CustomerCode;
                jamcVersion = options.JamcVersion;
                baseMpsApiUri = options.MpsUrl;
                proxyInfo.ProxyHost = options.ProxyHost;
                proxyInfo.ProxyPort = options.ProxyPort;
                // The proxy is used only when both host and port are non-empty. A port of "abc"
                // still sets UseProxy here, but the later port check stops the run.
                if (!string.IsNullOrEmpty(proxyInfo.ProxyHost) && !string.IsNullOrEmpty(proxyInfo.ProxyPort))
                {
                    proxyInfo.UseProxy = true;
                }

                proxyInfo.ProxyServiceUser = !string.IsNullOrEmpty(options.ProxyServiceUser);
                proxyInfo.ProxyUserName = options.ProxyUserName;
                proxyInfo.ProxyPassword = options.ProxyPassword;

                // Credentials are used for the current service user or for an explicit username
                // and password pair. A username without a password does not set this flag.
                if (proxyInfo.ProxyServiceUser || (!string.IsNullOrEmpty(proxyInfo.ProxyUserName) && !string.IsNullOrEmpty(proxyInfo.ProxyPassword)))
                {
                    proxyInfo.UseProxyCredentials = true;
                }

                // Logs only whether a password was given, never the password itself.
                _trace.DebugFormat("ProxyParameters: {0}:{1} {2} pwd:{3}", proxyInfo.ProxyHost, proxyInfo.ProxyPort, proxyInfo.ProxyUserName, proxyInfo.ProxyPassword != null ? "yes" : "no");

                if (!string.IsNullOrEmpty(options.Register))
                {
                    if (options.Register == "1")
                    {
                        onlyRegistration = true;
                    }
                }
            }

            // Errors are checked outside the success branch, because a failed parse leaves the ref
            // values at their defaults and records the errors in LastParserState.
            if (options.LastParserState != null && options.LastParserState.Errors.Any())
            {
                _trace.ErrorFormat("Incorrect program parameters: {0}", string.Join(";", MaskSecrets(args)));
                return true;
            }
            else
            {
                var proxyPort = 0;
                // A failed parse leaves proxyPort at 0. So "--proxyhost h --proxyport x" stops the
                // run, and so does a proxy host with no port at all.
                int.TryParse(options.ProxyPort, out proxyPort);
                if (!string.IsNullOrEmpty(options.ProxyHost) && proxyPort == 0)
                {
                    _trace.ErrorFormat("Incorrect program proxy host parameters: {0}", string.Join(";", MaskSecrets(args)));
                    return true;
                }

                if (!string.IsNullOrEmpty(options.ProxyHost) && (!string.IsNullOrEmpty(options.ProxyUserName) && string.IsNullOrEmpty(options.ProxyPassword)))
                {
                    _trace.ErrorFormat("Incorrect program proxy password parameters: {0}", string.Join(";", MaskSecrets(args)));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a copy, so the caller's array is not changed. It covers both the
        /// "--proxypassword=value" form and the two-token form. For example, ["--proxypassword",
        /// "p"] becomes ["--proxypassword", "***"]. Matching ignores case, and null entries are
        /// skipped.
        /// </summary>
        private static string[] MaskSecrets(string[] args)
        {
            if (args == null)
            {
                return null;
            }

            var masked = (string[])args.Clone();
            for (var index = 0; index < masked.Length; index++)
            {
                if (masked[index] == null)
                {
                    continue;
                }

                if (masked[index].StartsWith("--proxypassword=", StringComparison.OrdinalIgnoreCase))
                {
                    masked[index] = "--proxypassword=***";
                }
                else if (masked[index].Equals("--proxypassword", StringComparison.OrdinalIgnoreCase) && index + 1 < masked.Length)
                {
                    // Only the following token is replaced. The flag token itself stays so that
                    // the log still shows which option was given.
                    masked[index + 1] = "***";
                }
            }

            return masked;
        }

        /// <summary>
        /// Replaces connectorState with a fresh object and then fills its Status. When the
        /// diagnostic result is "Error", the status depends on the action: ErrorNoInternet becomes
        /// RunningAsServiceWithoutInternet and any other action becomes
        /// RunningAsServiceNotAccessibleFromEx. An exception from either connector call becomes
        /// JamServiceNotInstalledExecutedManually and is reported to the portal. Otherwise the
        /// state comes from CheckApiState.
        /// </summary>
        private static void CheckState(ref ConnectorState connectorState)
        {
            connectorState = new ConnectorState();

            try
            {
                // do we have an API to talk with or diagnosis to get
                var diagnostic = _serviceJamc.DiagnosticApi();

                if (diagnostic.Result == "Error")
                {
                    switch (diagnostic.Action)
                    {
                        case "ErrorNoInternet":
                            connectorState.Status = ExplorerDataJamStatusEnum.RunningAsServiceWithoutInternet.ToString();
                            break;
                        default:
                            connectorState.Status = ExplorerDataJamStatusEnum.RunningAsServiceNotAccessibleFromEx.ToString();
                            break;
                    }

                    _trace.ErrorFormat("JamcService.DiagnosticApi: {0}", JsonConvert.SerializeObject(diagnostic));
                    return;
                }
            }
            catch (Exception ex)
            {
                // see if we have received an error here
                _trace.ErrorFormat("JamcService.DiagnosticApi: unable to get JamcDiagnostic: {0}", ex.Message);
                connectorState.Status = ExplorerDataJamStatusEnum.JamServiceNotInstalledExecutedManually.ToString();
                _serviceMps.LogException(ex);
                return;
            }

            // we do only have a diagnostic connection - so, let's see if we can get some status
            if (connectorState.Status != ExplorerDataJamStatusEnum.RunningAsServiceWithoutInternet.ToString())
            {
                try
                {
                    // On success the whole object is replaced by the connector's own state,
                    // including Status and Version.
                    connectorState = _serviceJamc.CheckApiState();
                }
                catch (Exception ex)
                {
                    _trace.ErrorFormat("JamcService.CheckApiState: unable to get JamcStatus: {0}", ex.Message);
                    connectorState.Status = ExplorerDataJamStatusEnum.JamServiceNotInstalledExecutedManually.ToString();
                    _serviceMps.LogException(ex);
                }
            }
            else
            {
                SetProxyParameters();
            }
        }

        /// <summary>
        /// Returns true when the connector is usable. That is when it is RunningAsService or
        /// RunningAsUser and both keys are present, or when a new registration just succeeded. A
        /// running connector with no RegKey or no ApiKey gets a Witout status and false. Any other
        /// status gives false unless it is one of the two states that allow registration.
        /// </summary>
        private static bool CheckRegistration(ref ConnectorState connectorState, ref string jamcRegKey, ref string jamcApiKey, ref int? connectorId, ref bool registrationDone)
        {
            // A missing key matters only for a running connector. A stopped or unreachable
            // connector falls through to the later checks with its status unchanged.
            if (string.IsNullOrEmpty(jamcRegKey))
            {
                // jamc should not be installed
                if (connectorState.Status == ExplorerDataJamStatusEnum.RunningAsService.ToString() || connectorState.Status == ExplorerDataJamStatusEnum.RunningAsUser.ToString())
                {
                    connectorState.Status = ExplorerDataJamStatusEnum.RunningAsUserWitoutRegkey.ToString();
                    _trace.DebugFormat("JamcService.CheckRegistration: Status: {0}, version: {1}", connectorState.Status, connectorState.Version);
                    return false;
                }
            }

            if (string.IsNullOrEmpty(jamcApiKey))
            {
                // jamc should not be installed
                if (connectorState.Status == ExplorerDataJamStatusEnum.RunningAsService.ToString() || connectorState.Status == ExplorerDataJamStatusEnum.RunningAsUser.ToString())
                {
                    connectorState.Status = ExplorerDataJamStatusEnum.RunningAsUserWitoutApikey.ToString();
                    _trace.DebugFormat("JamcService.CheckRegistration: Status: {0}, version: {1}", connectorState.Status, connectorState.Version);
                    return false;
                }
            }

            if (connectorState.Status == ExplorerDataJamStatusEnum.RunningAsService.ToString() || connectorState.Status == ExplorerDataJamStatusEnum.RunningAsUser.ToString())
            {
                _trace.DebugFormat("JamcService.CheckRegistration: Status: {0}, version: {1}", connectorState.Status, connectorState.Version);
                return true;
            }

            _trace.ErrorFormat("JamcService.CheckRegistration - Connector status: {0}, version: {1}", connectorState.Status, connectorState.Version);

            // if the connector is running as NoRegistration or RunningWithoutSecureCredentials - let's try to register - explorer performs the registration after the connector was installed through explorer
            if (connectorState.Status == ExplorerDataJamStatusEnum.RunningAsUserWithoutSecureValuesOnRegKey.ToString() || connectorState.Status == ExplorerDataJamStatusEnum.RunningAsUserNotRegistered.ToString())
            {
                try
                {
                    // The registration key comes from the portal, is passed to the connector to
                    // register, and the connector's answer is written back to the portal. If any
                    // step throws, the method returns false, and the ref values may already hold
                    // the new keys.
                    var registrationKey = _serviceMps.GetJamcRegistrationKey();

                    var registration = _serviceJamc.RegisterJamc(registrationKey);
                    jamcRegKey = registration.RegKey.ToString();
                    jamcApiKey = registration.ApiKey;
                    connectorId = registration.ConnectorId;

                    _serviceMps.UpdateJamcRegistration(registration);

                    // The state is read again so that the status after registration decides the
                    // exit code.
                    connectorState = _serviceJamc.CheckApiState();

                    registrationDone = true;

                    return true;
                }
                catch (Exception ex)
                {
                    _serviceMps.LogException(ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Passes the keys to the connector. A failure is logged and reported to the portal, and
        /// the result is false either way, so Main goes on to the upgrade check.
        /// </summary>
        private static bool SetAuthentication(string jamcRegKey, string jamcApiKey)
        {
            try
            {
                _serviceJamc.SetAuthentication(jamcRegKey, jamcApiKey);
            }
            catch (Exception ex)
            {
                _trace.ErrorFormat("Unable to set Jamc Authentication: {0}", ex.Message);
                _serviceMps.LogException(ex);
            }

            return false;
        }

        private static void SetProxyParameters()
        {
            try
            {
                _serviceJamc.CheckProxyParameters();
            }
            catch (Exception ex)
            {
                _trace.ErrorFormat("Unable to check ProxyParameters: {0}", ex.Message);
                _serviceMps.LogException(ex);
            }
        }

        /// <summary>
        /// Reads extra fields from the version option in the form
        /// version;configItems;timeout;logLevel;sendLogs. For example, "2.1;abc;30;INFO;1" gives
        /// configItems "abc", timeout "30", which is also saved to the configuration, level "INFO",
        /// and sendLogs true. Missing trailing fields keep their previous values. A value without
        /// ";", an empty value, or "yes" changes nothing.
        /// </summary>
        private static void CheckVersionParameters(ILocalConfiguration configuration, string jamcVersion, ref string configItems, ref string jamcTimeout, ref string logsLevel, ref bool sendLogs)
        {
            if (!string.IsNullOrEmpty(jamcVersion) && jamcVersion != "yes")
            {
                if (jamcVersion.Trim().Contains(";"))
                {
                    if (jamcVersion.Trim().Split(';').Count() >= 2)
                    {
                        configItems = jamcVersion.Trim().Split(';')[1];
                    }

                    if (jamcVersion.Trim().Split(';').Count() >= 3)
                    {
                        jamcTimeout = jamcVersion.Trim().Split(';')[2];
                        configuration.UpdateJamcApiTimeout(jamcTimeout);
                    }

                    if (jamcVersion.Trim().Split(';').Count() >= 4)
                    {
                        logsLevel = jamcVersion.Trim().Split(';')[3];
                    }

                    if (jamcVersion.Trim().Split(';').Count() >= 5)
                    {
                        // Only the exact text "1" enables sending logs.
                        sendLogs = jamcVersion.Trim().Split(';')[4] == "1";
                    }
                }
            }
        }

        /// <summary>
        /// Handles the first field of the version option, and only when the value contains ";".
        /// "none" or an empty field does nothing. "autoenable" and "autodisable" switch the
        /// connector's auto-update. Any other value starts an upgrade when it differs from the
        /// connector's trimmed version. For example, "2.1;..." with connector version "2.0"
        /// upgrades to 2.1, and with "2.1" it does nothing.
        /// </summary>
        private static bool CheckNeedToBeUpgraded(ConnectorState connectorState, string jamcVersion)
        {
            // we need an indication that an upgrade is needed
            if (!string.IsNullOrEmpty(jamcVersion) && jamcVersion != "yes" && jamcVersion.Trim().Contains(";"))
            {
                var version = jamcVersion.Trim().Split(';')[0];
                if (!string.IsNullOrEmpty(version) && version != "none")
                {
                    if (version == "autoenable")
                    {
                        try
                        {
                            _serviceJamc.EnableJamcAutoUpdate();
                            return false;
                        }
                        catch (Exception ex)
                        {
                            _trace.ErrorFormat("Unable to enable autoupdate jamC: {0}", ex.Message);
                            _serviceMps.LogException(ex);
                            return true;
                        }
                    }

                    if (version == "autodisable")
                    {
                        try
                        {
                            _serviceJamc.DisableJamcAutoUpdate();
                            return false;
                        }
                        catch (Exception ex)
                        {
                            _trace.ErrorFormat("Unable to disable autoupdate jamC: {0}", ex.Message);
                            _serviceMps.LogException(ex);
                            return true;
                        }
                    }

                    // Only the connector version is trimmed. The requested version is trimmed only
                    // as part of the whole option string, so a space before the first ";" counts
                    // as a difference.
                    if (connectorState.Version.Trim() != version)
                    {
                        try
                        {
                            _serviceJamc.UpgradeJamc(version);
                            return false;
                        }
                        catch (Exception ex)
                        {
                            _trace.ErrorFormat("Unable to upgrade jamC: {0}", ex.Message);
                            _serviceMps.LogException(ex);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces the list with the one the portal service loads. It returns true after logging
        /// and reporting any failure, and the specific catches come first so that a missing
        /// directory or file gets its own message.
        /// </summary>
        private static bool LoadHpPrintersFromCsv(ref IList<DeviceIdentifier> hpPrinters)
        {
            try
            {
                hpPrinters = _serviceMps.LoadHpPrinters();
            }
            catch (DirectoryNotFoundException ex)
            {
                _trace.ErrorFormat("Unable to find send directory: {0}", ex.Message);
                _serviceMps.LogException(ex);

                return true;
            }
            catch (FileNotFoundException ex)
            {
                _trace.ErrorFormat("Unable to find csv file");
                _serviceMps.LogException(ex);

                return true;
            }
            catch (Exception ex)
            {
                _trace.ErrorFormat("Unable to load csv files: {0}", ex.Message);
                _serviceMps.LogException(ex);

                return true;
            }

            _trace.DebugFormat("Found {0} HpPrinters", hpPrinters.Count);

            return false;
        }

        /// <summary>
        /// A failure here is logged and reported but does not stop the run, so the printers are
        /// still uploaded with whatever details they already hold.
        /// </summary>
        private static void LoadCountersFromJamc(IList<DeviceIdentifier> hpPrinters, string configItems)
        {
            try
            {
                _serviceJamc.UpdateHpPrinterDetails(hpPrinters, configItems);
            }
            catch (Exception ex)
            {
                _trace.ErrorFormat("Unable to update Printer Details object: {0}", ex.Message);
                _serviceMps.LogException(ex);
            }
        }

        /// <summary>
        /// Upload failures are logged and reported to the portal, so neither caller's return code
        /// changes because of them.
        /// </summary>
        private static void UploadJamcCountersToMps(IList<DeviceIdentifier> hpPrinters, ConnectorState connState, int? connectorId)
        {
            try
            {
                _serviceMps.UploadHpPrinters(hpPrinters, connState, connectorId);
            }
            catch (Exception ex)
            {
                _trace.ErrorFormat("Unable to upload Printer Details: {0}", ex.Message);
                _serviceMps.LogException(ex);
            }
        }
    }
}
