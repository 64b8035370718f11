/*
 * Drives each service job against a real PortalServer and checks its effects. xUnit builds a new
 * instance of the class for every test, so each test gets a fresh ServiceFolder with its own temp
 * folder, config and portal. Tests put RunInfo or zip downloads in the portal folder, then run one
 * poll through Run.RequestAndExecute, a job class, or a MainService entry point. They assert on
 * the portal's upload folders, its request log, and files in the current directory. Dispose
 * deletes the folder after every test.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Stubs.Connector;
using SyriVik.eXplorer.Configuration;
using SyriVik.eXplorer.Service;
using Xunit;

namespace FleetManager.Tests.Service
{
    /// <summary>
    /// The service's jobs, each through the classes MainService joins, against the portal stand-in.
    /// </summary>
    public class ServiceJobsTests : IDisposable
    {
        private readonly ServiceFolder _folder = new ServiceFolder();

        /// <summary>MainService with its service-control entry points opened for the tests.</summary>
        private class StartedService : MainService
        {
            /// <summary>
            /// OnStart is given an empty argument array.
            /// </summary>
            public void Start() { OnStart(new string[0]); }
            public void StopNow() { OnStop(); }
            public void Command(int command) { OnCustomCommand(command); }
        }

        public void Dispose()
        {
            _folder.Dispose();
        }

        /// <summary>
        /// Each entry's content is "content of " followed by its name, which tests compare against
        /// after extraction. The zip is saved in the portal folder under the given name.
        /// </summary>
        private void ServeZip(string name, params string[] entries)
        {
            using (var zip = new ZipFile())
            {
                foreach (var entry in entries)
                {
                    zip.AddEntry(entry, "content of " + entry);
                }
                zip.Save(Path.Combine(_folder.PortalFolder, name));
            }
        }

        [Fact]
        public void Start_MakesTheIdentifierAndUploadsNetworkInfoAndEnvironment()
        {
            var service = new StartedService();
            // Start returns before the service's threads finish, hence the wait below. The finally
            // block stops the service even when an assertion fails, so its threads do not outlive
            // the test folder.
            service.Start();
            try
            {
                // Only the environment upload is waited for. The network and info uploads are
                // asserted right after it and are expected to have arrived by then.
                Assert.True(ServiceFolder.WaitFor(() => _folder.Uploads("PostEnvironmentInfo").Length == 1));
                var identifier = new SettingsManager().LoadExplorerSettings().Identifier;
                // The settings gain an identifier that parses as a GUID.
                Assert.True(Guid.TryParse(identifier, out _));
                Assert.Contains("<Customer>C0001</Customer>", File.ReadAllText(_folder.Uploads("PostNetworkDiscovery").Single()));
                Assert.Contains("<Info><Machine>", File.ReadAllText(_folder.Uploads("PostInfo").Single()));
                // The uploaded file name is the customer code, an underscore, the identifier and
                // ".info", for example C0001_ followed by the GUID and .info.
                Assert.Equal(string.Format("C0001_{0}.info", identifier), Path.GetFileName(_folder.Uploads("PostEnvironmentInfo").Single()));
            }
            finally
            {
                service.StopNow();
            }
        }

        [Fact]
        public void Poll_SendsInfoAndNetworkDiscoveryAndTakesThePollingInterval()
        {
            _folder.ServeRunInfo("<PollingInterval>7</PollingInterval><SendInfo>true</SendInfo><SendNetworkDiscovery>true</SendNetworkDiscovery>");
            var run = _folder.NewRun();

            run.RequestAndExecute();

            // The 7 from the RunInfo answer becomes the run's interval.
            Assert.Equal(7, run.PollingIntervalInMinutes);
            Assert.Contains("GetRunInfo?systemname=", _folder.Requests);
            // The request carries the interval held before the answer arrived, which is 5. Each
            // customer code is followed by "|", and jamcstatus is 0 because no connector check has
            // run.
            Assert.Contains("&customers=C0001|&pollinginterval=5&jamcstatus=0&agentisrunning=False", _folder.Requests);
            Assert.Single(_folder.Uploads("PostInfo"));
            Assert.Single(_folder.Uploads("PostNetworkDiscovery"));
        }

        [Fact]
        public void Poll_SendsServiceLogsAndTheWholeFolder()
        {
            // These relative paths resolve inside the service folder because ServiceFolder made it
            // the current directory.
            File.WriteAllText("service.log", "a log line");
            Directory.CreateDirectory(Path.Combine("Agent", "Log"));
            File.WriteAllText(Path.Combine("Agent", "Log", "agent.txt"), "agent log");
            _folder.ServeRunInfo("<SendServiceLogs>true</SendServiceLogs><SendMe>true</SendMe>");

            _folder.NewRun().RequestAndExecute();

            var zips = _folder.Uploads("SendExplorerLogs");
            // SendServiceLogs and SendMe each produce one zip, and both zips hold the service log,
            // the agent log and the config.
            Assert.Equal(2, zips.Length);
            foreach (var upload in zips)
            {
                using (var zip = ZipFile.Read(upload))
                {
                    Assert.Contains(zip.EntryFileNames, n => n.EndsWith("service.log"));
                    Assert.Contains(zip.EntryFileNames, n => n.EndsWith("agent.txt"));
                    Assert.Contains(zip.EntryFileNames, n => n.EndsWith(ServiceFolder.ConfigFileName));
                }
            }
            // The service logs keep the agent's own log folder as Agent/Log.
            Assert.Contains(zips, upload => { using (var zip = ZipFile.Read(upload)) return zip.EntryFileNames.Contains("Agent/Log/agent.txt"); });
            // The zips are deleted once sent.
            Assert.Empty(Directory.GetFiles(".", "*.zip"));
        }

        [Fact]
        public void Poll_ChecksUrlsThroughTheProxySetting()
        {
            _folder.ServeRunInfo("<CheckUrls>true</CheckUrls>");

            _folder.NewRun().RequestAndExecute();

            var report = File.ReadAllText(_folder.Uploads("PostEnvironmentInfo").Single());
            Assert.StartsWith("<CheckUrls><Machine>", report);
            // Splitting on the marker gives one more piece than there are matches, so 25 pieces
            // means 24 checked addresses.
            Assert.Equal(24, report.Split(new[] { "<Url><Address>" }, StringSplitOptions.None).Length - 1);
            // Each address is asked of the proxy, the portal stand-in, which refuses it.
            Assert.Contains("<Address>http://sd.symcb.com/sd.crl</Address><StatusCode>The remote server returned an error: (400) Bad Request.", report);
            // No address came back OK, which shows that every request went through the proxy.
            Assert.DoesNotContain("<StatusCode>OK</StatusCode>", report);
        }

        [Fact]
        public void Poll_CheckJamcRegistersTheConnectorThroughThePortal()
        {
            // The connector server starts unregistered and is disposed at the end of the block.
            using (var connector = new ConnectorServer(12350, "NotRegistered", "OK"))
            {
                _folder.ServeRunInfo("<CheckJamc>true</CheckJamc>");
                var run = _folder.NewRun();

                // The RunInfo asks for the check, which the next poll does first.
                run.RequestAndExecute();
                // After the first poll the flag is set, but no registration has happened yet.
                Assert.True(run.CheckJamc);
                Assert.False(connector.Registered);
                run.RequestAndExecute();

                Assert.True(connector.Registered);
                // The registration key request sends an empty explorerDataIdentifier along with
                // the customer code.
                Assert.Contains("GetJamcRegistrationKey?explorerDataIdentifier=&customerCode=C0001", _folder.Requests);
                Assert.Contains("UpdateJamcRegistration", _folder.Requests);
                // The poll after registration reports jamcstatus=1, where the earlier poll test
                // saw 0.
                Assert.Contains("&jamcstatus=1&", _folder.Requests);
            }
        }

        [Fact]
        public void Poll_InstallJamcDownloadsTheConnectorAndHasItsUpdaterChecked()
        {
            ServeZip("Jamc.zip", JamcManager.JamcUpdaterName, "connector.msi");
            // InstallJamc is given together with CheckJamc because the parser ignores connector
            // commands without it.
            _folder.ServeRunInfo("<CheckJamc>true</CheckJamc><InstallJamc>true</InstallJamc>");

            _folder.NewRun().RequestAndExecute();

            // The downloaded zip is unpacked under UpdateJAMC/Extract.
            Assert.True(File.Exists(Path.Combine("UpdateJAMC", "Extract", "connector.msi")));
            Assert.Contains("DownloadJamc?systemname=", _folder.Requests);
            // In these tests message=0 on a check means the identity accepted the file, while
            // message=1 means it refused.
            Assert.Contains("component=SyriVik.eXplorer.Jamc.Updater.exe&status=check&message=0", _folder.Requests);
        }

        [Fact]
        public void Poll_UpdatesTheAgentOnceTheIdentityTrustsIt()
        {
            // A file left in the extract folder by an earlier update is used to show that only
            // this package's files reach Agent.
            Directory.CreateDirectory(Path.Combine("Agent", "Update", "Extract"));
            File.WriteAllText(Path.Combine("Agent", "Update", "Extract", "Left.dll"), "from an earlier update");
            ServeZip("AgentUpdate.zip", "SNMPAgent.exe", "SNMPAgent.exe.config", "SNMPAgent.Core.dll");
            _folder.ServeRunInfo("<UpdateAgent>true</UpdateAgent>");

            _folder.NewRun().RequestAndExecute();

            // Each executable and library of this package is checked, and nothing else is copied.
            Assert.Contains("component=SNMPAgent.Core.dll&status=check&message=0", _folder.Requests);
            Assert.False(File.Exists(Path.Combine("Agent", "Left.dll")));

            // The extracted executable replaced the agent's copy, as its "content of" text shows.
            Assert.Equal("content of SNMPAgent.exe", File.ReadAllText(Path.Combine("Agent", "SNMPAgent.exe")));
            Assert.True(File.Exists(Path.Combine("Agent", "SNMPAgent.exe.config")));
            Assert.Contains("component=SNMPAgent.exe&status=check&message=0", _folder.Requests);
            Assert.Contains("component=SNMPAgent.exe&status=replace&message=ok", _folder.Requests);
            Assert.Contains("SetExplorerAgentUpdateCompleted", _folder.Requests);
            // The empty def file the restarted agent is given.
            Assert.Single(Directory.GetFiles("Agent", "*.def"));
        }

        [Fact]
        public void Poll_UpdatesTheIdentity()
        {
            // The real identity executable is copied in so the package holds a file the identity
            // accepts. Contrast the custom-command test, where a zip without it is refused.
            File.Copy("SyriVik.eXplorer.Identity.exe", Path.Combine(_folder.PortalFolder, "SyriVik.eXplorer.Identity.exe"));
            using (var zip = new ZipFile())
            {
                // An empty directory name puts the file at the root of the zip.
                zip.AddFile(Path.Combine(_folder.PortalFolder, "SyriVik.eXplorer.Identity.exe"), "");
                zip.AddEntry("identity.dat", "new identity data");
                zip.AddEntry("SyriVik.eXplorer.Identity.Core.dll", "library");
                zip.Save(Path.Combine(_folder.PortalFolder, "IdentityUpdate.zip"));
            }
            _folder.ServeRunInfo("<UpdateIdentity>true</UpdateIdentity>");

            _folder.NewRun().RequestAndExecute();

            Assert.Equal("new identity data", File.ReadAllText("identity.dat"));
            Assert.Contains("component=SyriVik.eXplorer.Identity.exe&status=check&message=0", _folder.Requests);
            Assert.Contains("component=SyriVik.eXplorer.Identity.Core.dll&status=check&message=0", _folder.Requests);
            Assert.Contains("component=SyriVik.eXplorer.Identity.exe&status=replace&message=ok", _folder.Requests);
        }

        [Fact]
        public void Poll_WritesTheAgentCommandFilesUnderAgent()
        {
            Directory.CreateDirectory("Agent");
            // Only eXplorerCommands are given. The first CommandArgument switches on the overrides
            // and exclusions files, and the second carries a browse configuration.
            _folder.ServeRunInfo("",
                "<CommandArgument><CommandLine>-P:C0001 -activateoverridesfile:yes -activateexclusionsfile:yes</CommandLine>" +
                "<IpList><Ip> 10.0.0.1 </Ip><Ip>10.0.0.2</Ip></IpList><Overrides>10.0.0.1;public</Overrides><Exclusions>10.0.0.9</Exclusions></CommandArgument>" +
                "<CommandArgument><CommandLine>-browse</CommandLine><BrowseCommandsConfiguration><Browse ip=\"10.0.0.3\" /></BrowseCommandsConfiguration></CommandArgument>");

            _folder.NewRun().RequestAndExecute();

            // The spaces around the first address are trimmed in the def file.
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, File.ReadAllLines(Directory.GetFiles("Agent", "*.def").Single()));
            Assert.Equal("10.0.0.1;public", File.ReadAllText(Directory.GetFiles("Agent", "*.overrides.txt").Single()).Trim());
            Assert.Equal("10.0.0.9", File.ReadAllText(Directory.GetFiles("Agent", "*.exclusions.txt").Single()).Trim());
            // The browse element is written on its own to an xml file under Agent.
            Assert.Equal("<Browse ip=\"10.0.0.3\" />", File.ReadAllText(Directory.GetFiles("Agent", "*.xml").Single()).Trim());
        }

        [Fact]
        public void UpdateService_DownloadsAndHasBothExecutablesChecked()
        {
            ServeZip("ServiceUpdate.zip", "SyriVik.eXplorer.Service.Updater.exe", "SyriVik.eXplorer.Service.exe");

            // SelfUpdate is called directly rather than through a poll.
            new SelfUpdate(new SettingsManager(), new WebServices(), new SyriVik.eXplorer.Service.Process()).DownloadAndUpdate();

            // The update is unpacked under Update/Extract next to the service.
            Assert.True(File.Exists(Path.Combine("Update", "Extract", "SyriVik.eXplorer.Service.exe")));
            Assert.Contains("component=SyriVik.eXplorer.Service.Updater.exe&status=check&message=0", _folder.Requests);
            Assert.Contains("component=SyriVik.eXplorer.Service.exe&status=check&message=0", _folder.Requests);
        }

        [Fact]
        public void Poll_MoveToMpsHasTheManagerChangeTheWebServer()
        {
            // Both flags are sent. The rules test shows MoveToMps then wins over MoveToHpac.
            _folder.ServeRunInfo("<MoveToMps>true</MoveToMps><MoveToHpac>true</MoveToHpac>");

            _folder.NewRun().RequestAndExecute();

            // The new web server URL is read back through a fresh SettingsManager, so the
            // manager's change must have been saved to the config.
            Assert.Equal("https://collector.example/explorer/", new SettingsManager().LoadExplorerSettings().WebServerUrl);
        }

        [Fact]
        public void Cleaner_DeletesAgentFilesOlderThanThreeDays()
        {
            Directory.CreateDirectory("Agent");
            // Every "old" file is dated four days back. old.log is old too but is not one of the
            // cleaned kinds, and new.def is current, so both should remain.
            foreach (var name in new[] { "old.def", "old.overrides.txt", "old.exclusions.txt", "new.def", "old.log" })
            {
                File.WriteAllText(Path.Combine("Agent", name), "");
                if (name.StartsWith("old"))
                {
                    File.SetLastWriteTime(Path.Combine("Agent", name), DateTime.Now.AddDays(-4));
                }
            }

            new Cleaner(new FileSystem()).Execute();

            // The default string order puts "new.def" before "old.log".
            Assert.Equal(new[] { "new.def", "old.log" }, Directory.GetFiles("Agent").Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void CustomCommands_PingUploadUpdateAndCheckIdentity()
        {
            var service = new StartedService();
            // Writing "stale" first shows that the ping command overwrote the file rather than
            // finding a result already there.
            File.WriteAllText(Common.ServiceCustomCommandsFileName, "stale");

            service.Command((int)Common.ServiceCustomCommands.PingWebServer);
            Assert.Equal(Common.PingWebServerSuccess, File.ReadAllText(Common.ServiceCustomCommandsFileName).Trim());

            service.Command((int)Common.ServiceCustomCommands.SendNetworkInfo);
            // No wait is used here, so the command completes its uploads before it returns.
            Assert.Single(_folder.Uploads("PostNetworkDiscovery"));
            Assert.Single(_folder.Uploads("PostInfo"));

            // Nothing was downloaded, so the identity refuses the updater and the update stops.
            service.Command((int)Common.ServiceCustomCommands.UpdateService);
            Assert.Contains("component=SyriVik.eXplorer.Service.Updater.exe&status=check&message=1", _folder.Requests);
            // Because the updater was refused, the service executable was never checked.
            Assert.DoesNotContain("component=SyriVik.eXplorer.Service.exe&status=check", _folder.Requests);

            ServeZip("IdentityUpdate.zip", "identity.dat");
            service.Command((int)Common.ServiceCustomCommands.UpdateIdentity);
            Assert.Contains("component=SyriVik.eXplorer.Identity.exe&status=check&message=1", _folder.Requests);
            // The refused update never writes identity.dat into the service folder.
            Assert.False(File.Exists("identity.dat"));

            // CheckIdentity asks about both executables whatever the first answer.
            service.Command((int)Common.ServiceCustomCommands.CheckIdentity);
            Assert.Contains("component=SyriVik.eXplorer.Service.exe&status=check&message=1", _folder.Requests);
        }
    }
}
