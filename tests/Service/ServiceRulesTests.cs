/*
 * Tests the rules under the jobs without running a poll. RunInfo is parsed from ServiceCommands
 * fragments through Parse. ExplorerSettings is built from argument arrays or loaded from a config
 * edited in a ServiceFolder. The zip tests check that an entry whose path leads out of its target
 * folder is refused before anything is written.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using SyriVik.eXplorer.Configuration;
using SyriVik.eXplorer.Service;
using Xunit;

namespace FleetManager.Tests.Service
{
    /// <summary>
    /// The rules the service's jobs rest on: RunInfo parsing, settings, and zips kept inside their
    /// folder.
    /// </summary>
    public class ServiceRulesTests
    {
        private static RunInfo Parse(string serviceCommands)
        {
            var runInfo = new RunInfo();
            // Only ServiceCommands is filled in; no eXplorerCommands element is given.
            runInfo.Deserialize("<RunInfo><ServiceCommands>" + serviceCommands + "</ServiceCommands></RunInfo>");
            return runInfo;
        }

        /// <summary>
        /// Values from 1 to 1000 inclusive are kept as given. 0, 1001 and text that is not a number
        /// all become 5.
        /// </summary>
        [Theory]
        [InlineData("1", 1)]
        [InlineData("1000", 1000)]
        [InlineData("0", 5)]
        [InlineData("1001", 5)]
        [InlineData("often", 5)]
        public void RunInfo_PollingIntervalOutsideOneToThousandMinutesFallsBackToFive(string value, int minutes)
        {
            var runInfo = Parse("<PollingInterval>" + value + "</PollingInterval>");

            // The element counts as present even when its value falls back to 5.
            Assert.True(runInfo.HasPollingInterval);
            Assert.Equal(minutes, runInfo.PollingInterval);
        }

        [Fact]
        public void RunInfo_ConnectorCommandsCountOnlyUnderCheckJamc()
        {
            var without = Parse("<InstallJamc>true</InstallJamc><RestartJamc>true</RestartJamc>");
            // "TRUE" in upper case counts here. Compare RunInfo_FlagsNeedTheTextTrue, where "True"
            // counts and "yes" does not.
            var with = Parse("<CheckJamc>TRUE</CheckJamc><InstallJamc>true</InstallJamc><UninstallJamc>false</UninstallJamc><RestartJamc>true</RestartJamc>");

            // Without CheckJamc, the InstallJamc and RestartJamc elements are ignored.
            Assert.False(without.HasCheckJamc || without.HasInstallJamc || without.HasRestartJamc);
            Assert.True(with.HasCheckJamc && with.HasInstallJamc && with.HasRestartJamc);
            // An explicit "false" leaves the flag off even under CheckJamc.
            Assert.False(with.HasUninstallJamc);
        }

        [Fact]
        public void RunInfo_MoveToMpsWinsOverMoveToHpac()
        {
            Assert.True(Parse("<MoveToHpac>true</MoveToHpac>").MoveToHpac);
            var both = Parse("<MoveToMps>true</MoveToMps><MoveToHpac>true</MoveToHpac>");
            Assert.True(both.MoveToMps);
            Assert.False(both.MoveToHpac);
        }

        [Fact]
        public void RunInfo_FlagsNeedTheTextTrue()
        {
            // "yes" and an empty element both read as false, while "True" reads as true.
            var runInfo = Parse("<UpdateAgent>yes</UpdateAgent><SendInfo>True</SendInfo><SendMe></SendMe>");

            Assert.False(runInfo.HasUpdateAgent);
            Assert.True(runInfo.SendInfo);
            Assert.False(runInfo.SendMe);
            // Flag text other than true is not an error, so the RunInfo stays valid.
            Assert.True(runInfo.IsValid);
        }

        [Fact]
        public void RunInfo_MalformedXmlThrowsAndIsInvalid()
        {
            var runInfo = new RunInfo();

            // A truncated document throws an XmlException, or a type derived from it, and leaves
            // the RunInfo invalid.
            Assert.ThrowsAny<System.Xml.XmlException>(() => runInfo.Deserialize("<RunInfo><ServiceCommands>"));
            Assert.False(runInfo.IsValid);
        }

        [Fact]
        public void Settings_SwitchesAreParsedWithTheirValueAfterTheFirstColon()
        {
            var settings = new ExplorerSettings(new[]
            {
                "-sa:CORP\\svc", "/HasProxy:TRUE", "-s:proxy.local", "-pp:8080", "-u:user", "-p:http://x:y", "ignored", "-islocalsystem"
            });

            Assert.Equal("CORP\\svc", settings.ServiceAccount);
            Assert.Equal("CORP\\svc", settings.DomainServiceAccountSlashNoDot);
            Assert.True(settings.HasProxy);
            // The same server and port 8080 are joined with a hyphen in the legacy form and with a
            // colon in the other.
            Assert.Equal("proxy.local-8080", settings.ProxyServerAndPortLegacy);
            Assert.Equal("proxy.local:8080", settings.ProxyServerAndPort);
            Assert.Equal("http://x:y", settings.ProxyPasswordEncrypted);
            // A switch without a colon has an empty value, which is not "true".
            Assert.False(settings.IsLocalSystem);

            // The service password goes on the command line encrypted, as the proxy password does.
            settings.ServicePassword = "service secret";
            // The round trip below splits ToArgs on single spaces, so it holds only while no
            // argument in that string contains a space.
            var args = settings.ToArgs();
            Assert.DoesNotContain("service secret", args);
            Assert.Equal("service secret", new ExplorerSettings(args.Split(' ')).ServicePassword);
        }

        [Fact]
        public void Settings_PollingIntervalThatDoesNotParseKeepsTheCurrentValue()
        {
            var settings = new ExplorerSettings();
            settings.SetPollingInterval("30");
            settings.SetPollingInterval("soon");

            // "soon" does not parse, so the 30 set before it remains.
            Assert.Equal(30, settings.PollingInterval);
        }

        [Fact]
        public void Settings_LoadAddsTheTrailingSlashAndSplitsCustomers()
        {
            // ServiceFolder makes its service folder current, so the relative path below is its
            // config. Disposing the folder restores the directory.
            using (var folder = new ServiceFolder())
            {
                var path = ServiceFolder.ConfigFileName;
                // The trailing slash is removed from the URL and the customer value becomes two
                // codes, so loading has to add the slash back and split on the comma.
                File.WriteAllText(path, File.ReadAllText(path)
                    .Replace("/Explorer/\"", "/Explorer\"").Replace("value=\"C0001\"", "value=\"C1,C2\""));

                var settings = new SettingsManager().LoadExplorerSettings();

                Assert.Equal(folder.BaseUrl + "Explorer/", settings.WebServerUrl);
                Assert.Equal(new[] { "C1", "C2" }, settings.Customers);
                // The expected arguments hold only the first customer, an empty -i value, the
                // proxy host in the hyphenated server-and-port form, and an empty --proxyport
                // value.
                Assert.Equal(string.Format("-c C1 -i  -v yes --mpsurl {0} --proxyhost 127.0.0.1-{1} --proxyport ", folder.BaseUrl, folder.Port),
                    settings.ToExplorerJamArgs());
            }
        }

        [Fact]
        public void Zip_EntryOutsideTheFolderIsRefusedBeforeAnythingIsWritten()
        {
            // This test makes its own temp folder instead of using a ServiceFolder, and deletes it
            // only when the assertions before the delete pass.
            var folder = Path.Combine(Path.GetTempPath(), "fleet-" + Guid.NewGuid().ToString("N"));
            var target = Directory.CreateDirectory(Path.Combine(folder, "Extract")).FullName;
            var zipPath = Path.Combine(folder, "evil.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("good.txt", "good");
                // This path climbs out of Extract into a sibling folder. Because "good.txt" comes
                // first, an empty target shows that even the valid entry was not written.
                zip.AddEntry("../Extract2/evil.txt", "evil");
                zip.Save(zipPath);
            }

            Assert.Throws<IOException>(() => new Zip().ExtractZip(zipPath, target));

            Assert.Empty(Directory.GetFiles(target));
            Assert.False(Directory.Exists(Path.Combine(folder, "Extract2")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SelfUpdate_ZipEntryOutsideTheFolderFailsTheDownload()
        {
            using (var folder = new ServiceFolder())
            {
                using (var zip = new ZipFile())
                {
                    // This entry would land in the parent of the extract folder.
                    zip.AddEntry("../SyriVik.eXplorer.Service.exe", "evil");
                    zip.Save(Path.Combine(folder.PortalFolder, "ServiceUpdate.zip"));
                }

                // A refused zip makes Download return false instead of throwing.
                Assert.False(new SelfUpdate(new SettingsManager(), new WebServices(), new SyriVik.eXplorer.Service.Process()).Download());
                Assert.False(File.Exists(Path.Combine("Update", "SyriVik.eXplorer.Service.exe")));
            }
        }
    }
}
