/*
 * Sets up and tears down one console run per test. The constructor makes a temp tree fleet-<guid>
 * holding console/csv and portal, starts a PortalServer over the portal folder and a
 * ConnectorServer on port 12350, then moves the process's current directory into the console
 * folder. Run hands Program.Main fixed customer, identifier and portal arguments. LastUpload,
 * PortalRequests and Log read back what the portal wrote to its folder and what log4net recorded.
 * The current directory, the root log level and port 12350 belong to the whole process, so only
 * one instance should be live at a time. Dispose restores the directory and log level before
 * stopping both servers and deleting the tree.
 */
using System;
using System.IO;
using System.Linq;
using Explorer.Jam.Console;
using Explorer.Jam.Service;
using FleetManager.Tests.Service;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;
using Stubs.Connector;
using Stubs.Portal;

namespace FleetManager.Tests.Console
{
    /// <summary>
    /// A working directory for the console with its csv folder, the portal stand-in on a free port
    /// and the connector stand-in where the console's settings point (port 12350), and its log.
    /// </summary>
    public sealed class ConsoleFolder : IDisposable
    {
        public const string Identifier = "11111111-2222-3333-4444-555555555555";
        /// <summary>
        /// Static, so one appender serves every instance. The static constructor attaches it once
        /// and each constructor clears it, so Log shows only the events since the latest
        /// ConsoleFolder was made.
        /// </summary>
        private static readonly MemoryAppender LogAppender = new MemoryAppender();
        public readonly string Root;
        public readonly string PortalFolder;
        public readonly int PortalPort;
        public ConnectorServer Connector { get; private set; }
        private readonly PortalServer _portal;
        private readonly string _previousDirectory;

        static ConsoleFolder()
        {
            BasicConfigurator.Configure(LogAppender);
        }

        public ConsoleFolder(string statusBefore = "RunningAsUserNotRegistered", string statusAfter = "RunningAsService")
        {
            LogAppender.Clear();
            var temp = Path.Combine(Path.GetTempPath(), "fleet-" + Guid.NewGuid().ToString("N"));
            // CreateDirectory returns the csv folder, so Parent gives the console folder: for a
            // temp folder fleet-abc, Root is fleet-abc\console, and Root\csv already exists for
            // WriteCsv.
            Root = Directory.CreateDirectory(Path.Combine(temp, "console", "csv")).Parent.FullName;
            PortalFolder = Path.Combine(temp, "portal");
            PortalPort = ServiceFolder.FreePort();
            _portal = new PortalServer(PortalFolder, PortalPort);
            Connector = new ConnectorServer(12350, statusBefore, statusAfter);
            // The old directory is kept so Dispose can restore it. While the instance lives,
            // relative paths in the tests such as "csv" or "config.json" resolve under Root.
            _previousDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Root;
        }

        /// <summary>A new connector in place of the old one, which forgets its registration.</summary>
        public void ReplaceConnector(string statusBefore, string statusAfter)
        {
            // The old server is disposed before the new one is made on the same port 12350.
            Connector.Dispose();
            Connector = new ConnectorServer(12350, statusBefore, statusAfter);
        }

        public void WriteCsv(string name, params string[] rows)
        {
            // Writes one row per line into Root\csv, replacing any file of that name.
            File.WriteAllLines(Path.Combine(Root, "csv", name), rows);
        }

        /// <summary>Runs the console as its Main does, with the real connector and portal clients.</summary>
        public int Run(params string[] options)
        {
            var args = new[] { "-c", "C0001", "-i", Identifier, "--mpsurl", string.Format("http://127.0.0.1:{0}/", PortalPort) };
            return Program.Main(new JamcService(), new MpsService(), args.Concat(options).ToArray());
        }

        /// <summary>The newest UploadJamcHpPrinters body the portal kept, or null.</summary>
        public JObject LastUpload
        {
            get
            {
                var folder = Path.Combine(PortalFolder, "uploadjamchpprinters");
                // The portal writes a new file for each upload, so the one with the latest write
                // time is the last upload. A missing folder or an empty one gives null.
                var newest = Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(File.GetLastWriteTime).LastOrDefault() : null;
                return newest == null ? null : JObject.Parse(File.ReadAllText(newest));
            }
        }

        public string PortalRequests
        {
            get
            {
                var log = Path.Combine(PortalFolder, "requests.log");
                // No log file means the portal got no request, and that reads as the empty string.
                return File.Exists(log) ? File.ReadAllText(log) : "";
            }
        }

        public string Log
        {
            get { return string.Join("\n", LogAppender.GetEvents().Select(e => e.RenderedMessage)); }
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _previousDirectory;
            ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Debug;
            Connector.Dispose();
            _portal.Dispose();
            try
            {
                // Root's parent is the fleet-<guid> folder, so the portal folder goes too. An
                // IOException, such as from a file still in use, leaves the tree behind without
                // failing the test.
                Directory.Delete(Path.GetDirectoryName(Root), true);
            }
            catch (IOException)
            {
            }
        }
    }
}
