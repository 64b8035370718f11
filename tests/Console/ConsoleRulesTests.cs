/*
 * Most tests call Program.Main with FakeJamcService and FakeMpsService, then check the exit code,
 * the status the fake portal got as UploadedStatus and the names in the fake connector's Calls.
 * The CSV, device-data and config tests call MpsService, JamcService and JamcConfig directly.
 * Tests that touch files use a ConsoleFolder only for its current directory. The device-data test
 * binds port 12350 itself with an HttpListener, so it cannot run alongside a ConsoleFolder's
 * ConnectorServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Explorer.Jam.Console;
using Explorer.Jam.Model;
using Explorer.Jam.Service;
using log4net;
using Xunit;

namespace FleetManager.Tests.Console
{
    /// <summary>
    /// The rules the console's jobs rest on: the connector status it reports, the version option,
    /// the CSV rows it reads and the secrets it keeps out of its log.
    /// </summary>
    public class ConsoleRulesTests
    {
        private static readonly string[] Args = { "-c", "C0001", "-i", ConsoleFolder.Identifier, "--mpsurl", "http://127.0.0.1/" };

        /// <summary>
        /// Columns are diagnostic result, diagnostic action, connector state and expected status. A
        /// null diagnostic or null state gives JamServiceNotInstalledExecutedManually, and each
        /// Error action maps to its own status. OK with RunningAsService, but no Registration on
        /// the fake portal, gives RunningAsUserWitoutRegkey.
        /// </summary>
        [Theory]
        [InlineData(null, null, "RunningAsService", "JamServiceNotInstalledExecutedManually")]
        [InlineData("Error", "ErrorNoInternet", "RunningAsService", "RunningAsServiceWithoutInternet")]
        [InlineData("Error", "ErrorProxy", "RunningAsService", "RunningAsServiceNotAccessibleFromEx")]
        [InlineData("OK", "None", null, "JamServiceNotInstalledExecutedManually")]
        [InlineData("OK", "None", "RunningAsService", "RunningAsUserWitoutRegkey")]
        public void ConnectorStatus_IsTheExitCodeAndWhatIsUploaded(string diagnosticResult, string diagnosticAction, string state, string expected)
        {
            var jamc = new FakeJamcService { DiagnosticResult = diagnosticResult, DiagnosticAction = diagnosticAction, State = state };
            var mps = new FakeMpsService();

            var code = Program.Main(jamc, mps, Args);

            // The exit code is the enum value whose name is expected, and that same name is what
            // was uploaded.
            Assert.Equal((int)Enum.Parse(typeof(ExplorerDataJamStatusEnum), expected), code);
            Assert.Equal(expected, mps.UploadedStatus);
            // None of these statuses goes on to collect printer details.
            Assert.DoesNotContain("UpdateHpPrinterDetails", jamc.Calls);
        }

        [Fact]
        public void ConnectorStatus_RegisteredWithoutAnApiKeyAnywhereStops()
        {
            var jamc = new FakeJamcService { State = "RunningAsUser" };
            // The registration has RegKey and ConnectorId but no ApiKey, so the run stops with
            // RunningAsUserWitoutApikey and never calls SetAuthentication.
            var mps = new FakeMpsService { Registration = new Connector { RegKey = Guid.NewGuid(), ConnectorId = 7 } };

            Assert.Equal((int)ExplorerDataJamStatusEnum.RunningAsUserWitoutApikey, Program.Main(jamc, mps, Args));
            Assert.DoesNotContain("SetAuthentication", jamc.Calls);
        }

        [Fact]
        public void ConnectorStatus_ThatIsNoKnownNameExitsAsUnknownAndIsUploadedAsGiven()
        {
            // "Upgrading" is no ExplorerDataJamStatusEnum name, so the exit code is UnknownStatus
            // while the portal receives the string unchanged.
            var jamc = new FakeJamcService { State = "Upgrading" };
            var mps = new FakeMpsService();

            Assert.Equal((int)ExplorerDataJamStatusEnum.UnknownStatus, Program.Main(jamc, mps, Args));
            Assert.Equal("Upgrading", mps.UploadedStatus);
        }

        [Fact]
        public void ConnectorStatus_NotRegisteredAndRefusedStopsWithoutCollecting()
        {
            // RegisterJamc is tried, yet the status stays RunningAsUserNotRegistered and no
            // printer details are collected.
            var jamc = new FakeJamcService { State = "RunningAsUserNotRegistered" };
            var mps = new FakeMpsService();

            Assert.Equal((int)ExplorerDataJamStatusEnum.RunningAsUserNotRegistered, Program.Main(jamc, mps, Args));
            Assert.Contains("RegisterJamc", jamc.Calls);
            Assert.DoesNotContain("UpdateHpPrinterDetails", jamc.Calls);
        }

        /// <summary>
        /// Only a value holding a ';' acts. "yes" and a bare "autoenable" call nothing, while
        /// "autodisable;" is enough to disable. "none" and "1.0.0" call nothing, and "2.0" gives
        /// UpgradeJamc 2.0.
        /// </summary>
        [Theory]
        [InlineData("yes", "")]
        [InlineData("autoenable", "")]
        [InlineData("none;DeviceName;;;", "")]
        [InlineData("autoenable;;;;", "EnableJamcAutoUpdate")]
        [InlineData("autodisable;", "DisableJamcAutoUpdate")]
        [InlineData("1.0.0;;;;", "")]
        [InlineData("2.0;;;;", "UpgradeJamc 2.0")]
        public void VersionOption_FirstFieldPicksTheConnectorCall(string version, string expected)
        {
            var jamc = new FakeJamcService();
            // A registration with an ApiKey lets every row reach collection, which the last assert
            // checks.
            var mps = new FakeMpsService { Registration = new Connector { RegKey = Guid.NewGuid(), ApiKey = "key", ConnectorId = 7 } };

            Program.Main(jamc, mps, Args.Concat(new[] { "-v", version }).ToArray());

            // Keeps only the auto-update and upgrade calls, so the joined string is "" when the
            // version option led to none.
            var upgradeCalls = jamc.Calls.Where(c => c.Contains("AutoUpdate") || c.StartsWith("UpgradeJamc"));
            Assert.Equal(expected, string.Join(",", upgradeCalls));
            Assert.Contains("UpdateHpPrinterDetails", jamc.Calls);
        }

        private static MpsService CsvReader()
        {
            var mps = new MpsService();
            // The MpsService reads the relative folder "csv", which lies under the Root that
            // ConsoleFolder made current.
            mps.Setup("C0001", ConsoleFolder.Identifier, LogManager.GetLogger("tests"), new LocalConfiguration(), new ProxyInfo(), "test", "http://127.0.0.1/");
            return mps;
        }

        [Fact]
        public void Csv_HpRowsOfTheNewestLowerCaseCsvAreRead()
        {
            using (var folder = new ConsoleFolder())
            {
                folder.WriteCsv("old.csv", "HP|M1|SN1|n|MAC1|10.0.0.1");
                // A relative path works because Root is the current directory; this dates old.csv
                // a day back.
                File.SetLastWriteTime(Path.Combine("csv", "old.csv"), DateTime.Now.AddDays(-1));
                folder.WriteCsv("new.csv", "Vendor|Model|Serial|Name|Mac|IP", " Hp |M2|SN2|n|AA:BB|10.0.0.2", "Lexmark|short", "hp|M3|SN3|n|CC:DD| 10.0.0.3 ");
                folder.WriteCsv("newest.CSV", "HP|M9|SN9|n|MAC9|10.0.0.9");
                File.WriteAllText(Path.Combine("csv", "notes.txt"), "HP|M8|SN8|n|MAC8|10.0.0.8");
                // This makes new.csv an hour old: older than newest.CSV, newer than old.csv. It is
                // set after writing because WriteCsv stamped it with now.
                File.SetLastWriteTime(Path.Combine("csv", "new.csv"), DateTime.Now.AddHours(-1));

                var printers = CsvReader().LoadHpPrinters();

                Assert.Equal(new[] { "10.0.0.2", "10.0.0.3" }, printers.Select(p => p.Addressing.IPAddress));
                Assert.Equal(new[] { "sn2", "sn3" }, printers.Select(p => p.Addressing.SerialNumber));
                Assert.Equal("aa:bb", printers[0].Addressing.MacAddress);
            }
        }

        [Fact]
        public void Csv_EmptyFolderAndShortHpRowFail()
        {
            using (var folder = new ConsoleFolder())
            {
                // With no .csv in the folder, the read throws FileNotFoundException.
                Assert.Throws<FileNotFoundException>(() => CsvReader().LoadHpPrinters());

                folder.WriteCsv("printers.csv", "HP|M1|SN1|n|MAC1|10.0.0.1", "HP|M2|SN2");
                // An HP row with only three fields throws IndexOutOfRangeException even after a
                // whole row, while a short non-HP row, as in the test above, is skipped.
                Assert.Throws<IndexOutOfRangeException>(() => CsvReader().LoadHpPrinters());

                // Through the run, a list that cannot be read stops it before the upload.
                Assert.Equal((int)ExplorerDataJamStatusEnum.RunningAsService, folder.Run());
                Assert.True(folder.Connector.Registered);
                Assert.Null(folder.LastUpload);
            }
        }

        [Fact]
        public void DeviceData_AnAnswerThatCannotBeReadIsAnErrorInEitherPass()
        {
            // The connector's settings address (port 12350) answers the first printer with what is no
            // JSON, the second with no device id and then, in the second pass, with no JSON again.
            var answers = new Queue<string>(new[] { "<html>", "{\"Results\":[]}", "<html>" });
            using (var listener = new HttpListener())
            {
                // Bound directly to the connector's fixed port 12350, so this test makes no
                // ConsoleFolder.
                listener.Prefixes.Add("http://127.0.0.1:12350/");
                listener.Start();
                new Thread(() =>
                {
                    // Answers exactly the three queued bodies, one per request, then the loop
                    // ends. IsBackground keeps the thread from holding the process open while it
                    // waits.
                    while (answers.Count > 0)
                    {
                        var context = listener.GetContext();
                        var body = Encoding.UTF8.GetBytes(answers.Dequeue());
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();
                var jamc = new JamcService();
                jamc.Setup("isv", new ProxyInfo(), LogManager.GetLogger("tests"), new LocalConfiguration());
                // Two printers with only an IP address set.
                var printers = new[] { "10.0.0.1", "10.0.0.2" }.Select(ip => new DeviceIdentifier { Addressing = new Addressing { IPAddress = ip } }).ToList();

                jamc.UpdateHpPrinterDetails(printers, null);

                // Neither printer gets counters, and both get an error message.
                Assert.All(printers, p => Assert.Null(p.SerializedCounters));
                Assert.All(printers, p => Assert.NotNull(p.ErrorsMessage));
            }
        }

        [Fact]
        public void JamcConfig_ReadsConfigJsonAndSavesItBack()
        {
            using (new ConsoleFolder())
            {
                // config.json goes in the current directory, Root, where JamcConfig reads it.
                File.WriteAllText("config.json", "{\"Environment\":{\"RegKey\":\"r1\",\"JamcProxy\":{\"Port\":\"8080\"}}}");

                var config = new JamcConfig();
                config.Environment.ApiKey = "a1";
                config.Save();

                // A fresh JamcConfig finds RegKey and the proxy port from the file beside the new
                // ApiKey, so Save writes back the fields it did not change.
                var saved = new JamcConfig();
                Assert.Equal("r1", saved.Environment.RegKey);
                Assert.Equal("a1", saved.Environment.ApiKey);
                Assert.Equal("8080", saved.Environment.JamcProxy.Port);
            }
        }

        [Fact]
        public void Secrets_AreMaskedInTheLoggedArguments()
        {
            using (var folder = new ConsoleFolder())
            {
                // Here the password is joined to its option with '='. The next call gives it as a
                // separate argument after an upper-case option.
                Program.Main(new FakeJamcService(), new FakeMpsService(), new[] { "-i", "x", "--mpsurl", "u", "--proxypassword=secret1" });
                Program.Main(new FakeJamcService(), new FakeMpsService(), Args.Concat(new[] { "--proxyhost", "p", "--PROXYPASSWORD", "secret2" }).ToArray());

                Assert.Contains("--proxypassword=***", folder.Log);
                // The logged arguments are joined with ';', so the masked value follows its
                // option. The option's case does not matter to the masking.
                Assert.Contains("--PROXYPASSWORD;***", folder.Log);
                // Neither secret1 nor secret2 appears anywhere in the log.
                Assert.DoesNotContain("secret", folder.Log);
            }
        }
    }
}
