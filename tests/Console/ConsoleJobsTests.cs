/*
 * Each test makes a fresh ConsoleFolder, writes the printer CSV and calls Run one or more times.
 * It then checks the exit code, which is an ExplorerDataJamStatusEnum value; the ConnectorServer's
 * Registered, ApiKey, AutoUpdate and QueuedVersion; and the bodies the portal kept under its
 * folder. Later runs in the same folder see the registration and uploads of earlier ones, so the
 * order of runs within a test matters.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using Explorer.Jam.Console;
using Explorer.Jam.Model;
using Explorer.Jam.Service;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;
using Stubs.Connector;
using Xunit;

namespace FleetManager.Tests.Console
{
    /// <summary>
    /// The console's jobs through Program.Main with the real connector and portal clients, against
    /// the connector and portal stand-ins.
    /// </summary>
    public class ConsoleJobsTests
    {
        /// <summary>
        /// Six pipe-separated fields in the header's order, Vendor|Model|Serial|Name|Mac|IP.
        /// </summary>
        private const string HpPrinter = "HP|LaserJet M404|CNB1234567|Office-1|A0:B1:C2:D3:E4:F5|10.0.0.21";
        /// <summary>
        /// Program.Main returns the status as an int, so expected codes are cast the same way.
        /// </summary>
        private static readonly int RunningAsService = (int)ExplorerDataJamStatusEnum.RunningAsService;

        private static int UploadCount(ConsoleFolder folder)
        {
            var uploads = Path.Combine(folder.PortalFolder, "uploadjamchpprinters");
            // The portal keeps a new file for every UploadJamcHpPrinters call, so the file count
            // is the number of uploads, and 0 when none has come.
            return Directory.Exists(uploads) ? Directory.GetFiles(uploads).Length : 0;
        }

        [Fact]
        public void CollectionRun_RegistersTheConnectorAndUploadsADeviceIdForEachHpPrinter()
        {
            using (var folder = new ConsoleFolder())
            {
                folder.WriteCsv("printers.csv", "Vendor|Model|Serial|Name|Mac|IP", HpPrinter,
                    "Brother|HL-L2350|E78234|Office-2|00:80:77:11:22:33|10.0.0.22",
                    " hp |PageWide 477|CN98765432|Floor-3|3C:52:82:00:11:22|10.0.0.23");

                Assert.Equal(RunningAsService, folder.Run());

                Assert.True(folder.Connector.Registered);
                var upload = folder.LastUpload;
                Assert.Equal("RunningAsService", (string)upload["JamConnectorStatus"]);
                Assert.Equal("1001", (string)upload["JamConnectorId"]);
                var printers = (JArray)upload["HpPrinters"];
                Assert.Equal(new[] { "10.0.0.21", "10.0.0.23" }, printers.Select(p => (string)p["Addressing"]["IPAddress"]));
                // The serial CNB1234567 from the CSV is uploaded lower-cased.
                Assert.Equal("cnb1234567", (string)printers[0]["Addressing"]["SerialNumber"]);
                // Every uploaded printer must carry a DeviceId that parses as a Guid.
                Assert.All(printers, p => Assert.True(Guid.TryParse((string)p["DeviceIdentity"]["DeviceId"], out _)));

                // The next run finds the registration at the portal and keeps the connector's key.
                var apiKey = folder.Connector.ApiKey;
                Assert.Equal(RunningAsService, folder.Run());
                Assert.Equal(apiKey, folder.Connector.ApiKey);
                // The second run uploads again, with the same two printers.
                Assert.Equal(2, ((JArray)folder.LastUpload["HpPrinters"]).Count);
            }
        }

        [Fact]
        public void RegistrationOnly_RegistersAConnectorThatNeedsItAndStops()
        {
            using (var folder = new ConsoleFolder("RunningAsUserWithoutSecureValuesOnRegKey", "RunningAsService"))
            {
                folder.WriteCsv("printers.csv", HpPrinter);

                // "-r 1" asks for registration only, and the run still ends with the
                // RunningAsService code.
                Assert.Equal(RunningAsService, folder.Run("-r", "1"));

                Assert.True(folder.Connector.Registered);
                // The registration-only run uploads once, with an empty printer list, although the
                // CSV holds an HP row.
                Assert.Empty((JArray)folder.LastUpload["HpPrinters"]);
                // Registered now, so registration-only returns the status without another upload.
                Assert.Equal(RunningAsService, folder.Run("-r", "1"));
                // One file after two runs shows the second run made no upload.
                Assert.Equal(1, UploadCount(folder));
            }
        }

        [Fact]
        public void VersionOption_SetsConfigItemsTimeoutAndLogLevel()
        {
            using (var folder = new ConsoleFolder())
            {
                folder.WriteCsv("printers.csv", HpPrinter);
                try
                {
                    // The -v value is split on ';'. Here the first field is none, the second lists
                    // config item names separated by commas, the third is the API timeout and the
                    // fourth is the log level. The asserts below check the second to fourth
                    // fields.
                    folder.Run("-v", "none;DeviceName,PageCount;45000;ERROR;1");

                    // The timeout is saved into the test host's own configuration file, which is
                    // why the finally block writes 30000 back.
                    Assert.Equal("45000", ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["jamcApiTimeout"].Value);
                    Assert.Equal(Level.Error, ((Hierarchy)LogManager.GetRepository()).Root.Level);
                    // SerializedCounters is Base64 of UTF-8 JSON, whose ConfigItems list holds one
                    // Name object for each name from the second field.
                    var counters = Encoding.UTF8.GetString(Convert.FromBase64String((string)folder.LastUpload["HpPrinters"][0]["SerializedCounters"]));
                    Assert.Contains("\"ConfigItems\":[{\"Name\":\"DeviceName\"},{\"Name\":\"PageCount\"}]", counters);
                }
                finally
                {
                    // Runs even when an assert fails, so later tests read a jamcApiTimeout of
                    // 30000.
                    new LocalConfiguration().UpdateJamcApiTimeout("30000");
                }
            }
        }

        [Fact]
        public void VersionOption_FirstFieldTurnsAutoUpdateOrQueuesAnUpgrade()
        {
            using (var folder = new ConsoleFolder())
            {
                folder.WriteCsv("printers.csv", HpPrinter);

                // Only the first field is set, and the four ';' leave the rest empty.
                folder.Run("-v", "autoenable;;;;");
                Assert.True(folder.Connector.AutoUpdate);
                folder.Run("-v", "autodisable;;;;");
                Assert.False(folder.Connector.AutoUpdate);
                // A version equal to ConnectorServer.Version queues no upgrade, while 2.0 below is
                // queued.
                folder.Run("-v", ConnectorServer.Version + ";;;;");
                Assert.Null(folder.Connector.QueuedVersion);
                folder.Run("-v", "2.0;;;;");
                Assert.Equal("2.0", folder.Connector.QueuedVersion);
                // Four runs with -v give four uploads, so the version option does not stop the
                // upload.
                Assert.Equal(4, UploadCount(folder));
            }
        }

        [Fact]
        public void VersionOption_ARefusedConnectorCallStopsTheRunBeforeTheUpload()
        {
            using (var folder = new ConsoleFolder())
            {
                folder.WriteCsv("printers.csv", HpPrinter);
                // This first run registers and leaves its keys at the portal.
                folder.Run();
                // The portal still holds the old connector's keys, which the new one refuses.
                folder.ReplaceConnector("RunningAsService", "RunningAsService");

                // The exit code stays RunningAsService even though the run stopped before its
                // upload.
                Assert.Equal(RunningAsService, folder.Run("-v", "2.0;;;;"));

                // No upgrade is queued and only the first run's upload exists.
                Assert.Null(folder.Connector.QueuedVersion);
                Assert.Equal(1, UploadCount(folder));
            }
        }

        [Fact]
        public void BadParameters_StopTheRunBeforeAnyCall()
        {
            using (var folder = new ConsoleFolder())
            {
                // Without -c the arguments are refused and Main returns 0.
                Assert.Equal(0, Program.Main(new JamcService(), new MpsService(), new[] { "-i", "x", "--mpsurl", "http://127.0.0.1/" }));
                // A proxy host with no port, a port that is not a number and a user name with no
                // password are each refused with 0.
                Assert.Equal(0, folder.Run("--proxyhost", "proxy.local"));
                Assert.Equal(0, folder.Run("--proxyhost", "proxy.local", "--proxyport", "http"));
                Assert.Equal(0, folder.Run("--proxyhost", "proxy.local", "--proxyport", "8080", "--proxyusername", "user"));

                // An empty request log shows that none of the runs through Run reached the portal,
                // and the connector stays unregistered.
                Assert.Equal("", folder.PortalRequests);
                Assert.False(folder.Connector.Registered);
                Assert.Contains("Incorrect program parameters", folder.Log);
                Assert.Contains("Incorrect program proxy host parameters", folder.Log);
                Assert.Contains("Incorrect program proxy password parameters", folder.Log);
            }
        }
    }
}
