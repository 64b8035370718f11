/*
 * Turns an XML run-information document into switches and values that the service acts on.
 * Deserialize loads the text into an XmlDocument and reads single elements under
 * RunInfo/ServiceCommands into boolean and string properties. It then turns each
 * RunInfo/eXplorerCommands/CommandArgument element into a CommandArgument holding a command line,
 * an address list, optional overrides and exclusions, and browse-configuration markup. All results
 * are plain state on the RunInfo instance, filled in by one Deserialize call, and IsValid reports
 * whether that call read the whole document.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SyriVik.eXplorer.Configuration;

namespace SyriVik.eXplorer.Service
{
    public class RunInfo
    {
        public bool HasPollingInterval { get; set; }
        public int PollingInterval { get; set; }
        public bool HasUpdateAgent { get; set; }
        public bool HasUpdateIdentity { get; set; }
        public bool HasUpdateService { get; set; }
        public IList<CommandArgument> CommandArguments { get; set; }
        /// <summary>
        /// True only after a Deserialize call has read every section without an exception; false
        /// after a call that failed.
        /// </summary>
        public bool IsValid { get; set; }
        public bool SendServiceLogs { get; set; }
        public bool SendMe { get; set; }
        /// <summary>
        /// The setters from here down are internal, so outside this assembly these values can only
        /// come from Deserialize.
        /// </summary>
        public bool HasCheckJamc { get; internal set; }
        public bool HasInstallJamc { get; internal set; }
        public bool HasUninstallJamc { get; internal set; }
        public bool HasRestartJamc { get; internal set; }
        public bool MoveToMps { get; internal set; }
        public bool MoveToHpac { get; internal set; }
        public bool SendNetworkDiscovery { get; internal set; }
        public bool SendInfo { get; internal set; }
        public bool CheckUrls { get; internal set; }
        public string CommandsTrace { get; internal set; }

        /// <summary>
        /// Switches are read as case-insensitive "true": the element text is lower-cased and
        /// compared exactly, so "True" or "TRUE" set a flag, while "1", "yes", text padded with
        /// spaces or a missing element leave it false. Flags are only ever set to true here and
        /// never cleared, and only CommandArguments is replaced on each call, so a second call on
        /// the same instance keeps switches turned on by the first document.
        /// </summary>
        public void Deserialize(string runInfoAsXml)
        {
            // The list is replaced before parsing starts, so after a failure it holds the
            // arguments read up to that point rather than stale ones or null.
            CommandArguments = new List<CommandArgument>();

            try
            {
                // A null XmlResolver means no external DTDs or entities are fetched while loading.
                // Malformed text makes LoadXml throw, which ends in the catch block at the bottom.
                var xmlDocument = new XmlDocument { XmlResolver = null };
                xmlDocument.LoadXml(runInfoAsXml);

                // The raw text is handed to ExplorerSettings.SetPollingInterval for conversion and
                // read back from PollingInterval. When the element is absent, PollingInterval
                // keeps its default of 0 and HasPollingInterval stays false, so callers should
                // test HasPollingInterval rather than the number.
                var pollingIntervalNode = xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/PollingInterval");
                if (pollingIntervalNode != null)
                {
                    var settings = new ExplorerSettings();
                    settings.SetPollingInterval(pollingIntervalNode.InnerText);

                    PollingInterval = settings.PollingInterval;
                    HasPollingInterval = true;
                }

                // The null-conditional makes a missing element compare null with "true", which is
                // false, so no exception is raised.
                if (xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/CheckJamc")?.InnerText.ToLower() == "true")
                {
                    HasCheckJamc = true;
                }

                var updateAgentNode = xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/UpdateAgent");
                if (updateAgentNode != null && updateAgentNode.InnerText.ToLower() == "true")
                {
                    HasUpdateAgent = true;
                }

                var updateIdentityNode =
                    xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/UpdateIdentity");
                if (updateIdentityNode != null && updateIdentityNode.InnerText.ToLower() == "true")
                {
                    HasUpdateIdentity = true;
                }

                var updateServiceNode =
                    xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/UpdateService");
                if (updateServiceNode != null && updateServiceNode.InnerText.ToLower() == "true")
                {
                    HasUpdateService = true;
                }

                var sendServiceLogsNode =
                    xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/SendServiceLogs");
                if (sendServiceLogsNode != null && sendServiceLogsNode.InnerText.ToLower() == "true")
                {
                    SendServiceLogs = true;
                }
                // SendTrace is copied verbatim with no true test: an empty element gives an empty
                // string, and a missing one leaves CommandsTrace null.
                var sendTraceNode =
                    xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/SendTrace");
                if (sendTraceNode != null)
                {
                    CommandsTrace = sendTraceNode.InnerText;
                }

                var sendMeNode =
                    xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/SendMe");
                if (sendMeNode != null && sendMeNode.InnerText.ToLower() == "true")
                {
                    SendMe = true;
                }

                var checkJamcNode =
                    xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/CheckJamc");
                // The three Jamc actions are read only when CheckJamc is true, and they are looked
                // up as siblings under the same ServiceCommands element. So InstallJamc set to
                // true while CheckJamc is absent or false leaves HasInstallJamc false.
                if (checkJamcNode != null && !string.IsNullOrEmpty(checkJamcNode.InnerText) && checkJamcNode.InnerText.ToLower() == "true")
                {
                    var installJamcNode =
                        checkJamcNode.ParentNode.SelectSingleNode("InstallJamc");
                    if (installJamcNode != null && !string.IsNullOrEmpty(installJamcNode.InnerText) && installJamcNode.InnerText.ToLower() == "true")
                    {
                        HasInstallJamc = true;
                    }
                    var uninstallJamcNode =
                        checkJamcNode.ParentNode.SelectSingleNode("UninstallJamc");
                    if (uninstallJamcNode != null && !string.IsNullOrEmpty(uninstallJamcNode.InnerText) && uninstallJamcNode.InnerText.ToLower() == "true")
                    {
                        HasUninstallJamc = true;
                    }
                    var restartJamcNode =
                        checkJamcNode.ParentNode.SelectSingleNode("RestartJamc");
                    if (restartJamcNode != null && !string.IsNullOrEmpty(restartJamcNode.InnerText) && restartJamcNode.InnerText.ToLower() == "true")
                    {
                        HasRestartJamc = true;
                    }
                }
                
                var moveToMpsNode =
                    xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/MoveToMps");
                if (moveToMpsNode != null && !string.IsNullOrEmpty(moveToMpsNode.InnerText) && moveToMpsNode.InnerText.ToLower() == "true")
                {
                    MoveToMps = true;
                }
                var moveToHpacNode =
                    xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/MoveToHpac");
                if (moveToHpacNode != null && !string.IsNullOrEmpty(moveToHpacNode.InnerText) && moveToHpacNode.InnerText.ToLower() == "true")
                {
                    // MoveToMps is parsed first and takes precedence: when both elements are true,
                    // only MoveToMps is set, so on a fresh instance the two moves are never both
                    // true.
                    if (!MoveToMps)
                    {
                        MoveToHpac = true;
                    }
                }
                
                var hasSendNetworkDiscoveryNode = xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/SendNetworkDiscovery");
                if (hasSendNetworkDiscoveryNode != null && !string.IsNullOrEmpty(hasSendNetworkDiscoveryNode.InnerText) &&
                    hasSendNetworkDiscoveryNode.InnerText.ToLower() == "true")
                {
                    SendNetworkDiscovery = true;
                }
                
                var hasSendInfoNode = xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/SendInfo");
                if (hasSendInfoNode != null && !string.IsNullOrEmpty(hasSendInfoNode.InnerText) &&
                    hasSendInfoNode.InnerText.ToLower() == "true")
                {
                    SendInfo = true;
                }
                
                var hasCheckUrlsNode = xmlDocument.SelectSingleNode("RunInfo/ServiceCommands/CheckUrls");
                if (hasCheckUrlsNode != null && !string.IsNullOrEmpty(hasCheckUrlsNode.InnerText) &&
                    hasCheckUrlsNode.InnerText.ToLower() == "true")
                {
                    CheckUrls = true;
                }

                // Each CommandArgument element becomes one list entry, in document order; a
                // missing eXplorerCommands section leaves the list empty.
                var commandArgumentNodes = xmlDocument.SelectNodes("RunInfo/eXplorerCommands/CommandArgument");
                if (commandArgumentNodes != null)
                {
                    foreach (XmlNode commandArgNode in commandArgumentNodes)
                    {
                        var commandArgument = new CommandArgument();

                        // A missing child element leaves the matching property at its default:
                        // null strings, false flags and the empty IpList from the constructor.
                        var commandLineNode = commandArgNode.SelectSingleNode("CommandLine");
                        if (commandLineNode != null)
                        {
                            commandArgument.CommandLine = commandLineNode.InnerText;
                        }

                        var ipListNode = commandArgNode.SelectSingleNode("IpList");
                        if (ipListNode != null)
                        {
                            // Every child of IpList adds one trimmed text entry, whatever its
                            // element name; for example, <Ip> a </Ip> adds "a".
                            foreach (XmlNode ipNode in ipListNode.ChildNodes)
                            {
                                commandArgument.IpList.Add(ipNode.InnerText.Trim());
                            }
                        }

                        var overridesNode = commandArgNode.SelectSingleNode("Overrides");
                        if (overridesNode != null)
                        {
                            // HasOverrides, like HasExclusions below, marks that the element is
                            // present, not that it has content: an empty element still sets the
                            // flag, with the text left as an empty string.
                            commandArgument.HasOverrides = true;
                            commandArgument.Overrides = overridesNode.InnerText;
                        }

                        var exclusionsNode = commandArgNode.SelectSingleNode("Exclusions");
                        if (exclusionsNode != null)
                        {
                            commandArgument.HasExclusions = true;
                            commandArgument.Exclusions = exclusionsNode.InnerText;
                        }

                        var browserCommandsNode = commandArgNode.SelectSingleNode("BrowseCommandsConfiguration");
                        if (browserCommandsNode != null)
                        {
                            // InnerXml keeps nested elements as markup text instead of flattening
                            // them to their text content; only the outer whitespace is trimmed.
                            commandArgument.BrowserCommands = browserCommandsNode.InnerXml.Trim();
                        }

                        CommandArguments.Add(commandArgument);
                    }
                }

                IsValid = true;
            }
            catch (Exception)
            {
                // Any failure sets IsValid to false and rethrows the same exception, so the caller
                // sees both; properties set before the failure keep their values.
                IsValid = false;
                throw;
            }
        }
    }

    /// <summary>
    /// One command entry from the eXplorerCommands section. The constructor makes IpList an empty
    /// list, so Deserialize can add to it without a null check.
    /// </summary>
    public class CommandArgument
    {
        public string BrowserCommands { get; set; }
        public string CommandLine { get; set; }
        public IList<string> IpList { get; set; }
        public bool HasOverrides { get; set; }
        public string Overrides { get; set; }
        public bool HasExclusions { get; set; }
        public string Exclusions { get; set; }

        public CommandArgument()
        {
            IpList = new List<string>();
        }
    }
}
