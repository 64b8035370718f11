/*
 * Builds a throwaway service installation for one test and tears it down afterwards. The
 * constructor creates a unique temp folder with service and portal subfolders. It writes the
 * shipped config with its port text replaced, copies the two helper executables and starts a
 * PortalServer on the chosen port. Finally it makes the service folder the current directory, so
 * relative paths in the tests and in the service code resolve there. The other members let tests
 * put the portal's answers in place, read what it received, build a Run, and wait for work done on
 * other threads. Dispose undoes the directory change and deletes everything.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using log4net;
using Stubs.Portal;
using SyriVik.eXplorer.Service;

namespace FleetManager.Tests.Service
{
    /// <summary>
    /// A service folder in a temporary directory, made the current directory: the shipped settings
    /// pointed at a portal stand-in on a free port, and the identity and manager stand-ins.
    /// </summary>
    public sealed class ServiceFolder : IDisposable
    {
        public const string ConfigFileName = "SyriVik.eXplorer.Service.exe.config";
        public readonly string Root;
        public readonly string PortalFolder;
        public readonly int Port;
        private readonly PortalServer _portal;
        private readonly string _previousDirectory;

        /// <summary>
        /// The steps run in order: logging is set up first, then the files are written, then the
        /// portal is started, and the current directory changes last. If the constructor throws
        /// partway through, the current directory is left unchanged.
        /// </summary>
        public ServiceFolder()
        {
            LoggingService.InitializeLog(LogManager.GetLogger("tests"));
            // The "N" format gives 32 hex digits without hyphens, so every instance gets its own
            // folder name.
            var temp = Path.Combine(Path.GetTempPath(), "fleet-" + Guid.NewGuid().ToString("N"));
            Root = Directory.CreateDirectory(Path.Combine(temp, "service")).FullName;
            PortalFolder = Path.Combine(temp, "portal");
            Port = FreePort();
            var here = AppDomain.CurrentDomain.BaseDirectory;
            // The config is read from a "service" folder under the test binaries. Every occurrence
            // of "8085" in it is replaced with the chosen port.
            File.WriteAllText(Path.Combine(Root, ConfigFileName),
                File.ReadAllText(Path.Combine(here, "service", ConfigFileName)).Replace("8085", Port.ToString()));
            foreach (var exe in new[] { "SyriVik.eXplorer.Identity.exe", "SyriVik.eXplorer.Service.Manager.exe" })
            {
                File.Copy(Path.Combine(here, exe), Path.Combine(Root, exe));
                // Each copied executable is marked executable, and the constructor waits for chmod
                // to finish before going on.
                System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(Root, exe)).WaitForExit();
            }
            _portal = new PortalServer(PortalFolder, Port);
            _previousDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Root;
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused loopback port. The listener is stopped
        /// straight away, so the number is only known to have been free at that moment.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string BaseUrl
        {
            get { return string.Format("http://127.0.0.1:{0}/", Port); }
        }

        /// <summary>Puts the RunInfo document that the portal answers GetRunInfo with.</summary>
        public void ServeRunInfo(string serviceCommands, string explorerCommands = "")
        {
            // This overwrites any earlier runinfo.xml. Both arguments are inserted without
            // escaping, so callers pass XML fragments. The default empty explorerCommands gives an
            // empty eXplorerCommands element.
            File.WriteAllText(Path.Combine(PortalFolder, "runinfo.xml"), string.Format(
                "<RunInfo><ServiceCommands>{0}</ServiceCommands><eXplorerCommands>{1}</eXplorerCommands></RunInfo>",
                serviceCommands, explorerCommands));
        }

        /// <summary>Files the portal kept from uploads to the given call.</summary>
        public string[] Uploads(string call)
        {
            // Uploads are looked for in a folder named after the lower-cased call, so "PostInfo"
            // reads from portal/postinfo.
            var folder = Path.Combine(PortalFolder, call.ToLowerInvariant());
            // A missing folder gives an empty array instead of throwing, so a test can assert a
            // count before anything has been uploaded.
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        public string Requests
        {
            get
            {
                var log = Path.Combine(PortalFolder, "requests.log");
                // This is empty until the portal has logged a request.
                return File.Exists(log) ? File.ReadAllText(log) : "";
            }
        }

        public Run NewRun()
        {
            // Each call builds a Run with new collaborators. Its settings come from the config in
            // the current directory, which the constructor set to Root.
            return new Run(new SettingsManager(), new WebServices(), new SyriVik.eXplorer.Service.Process(), new FileSystem(), new Zip());
        }

        /// <summary>Waits up to 20 s for the condition, as the service's work runs on its own threads.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(20);
            // The condition is checked about every 100 ms. For example, if it becomes true after
            // 350 ms, the loop ends after four sleeps.
            while (!condition() && DateTime.Now < until)
            {
                System.Threading.Thread.Sleep(100);
            }
            // The condition is checked once more, so one that becomes true right at the deadline
            // still returns true.
            return condition();
        }

        public void Dispose()
        {
            // The previous directory is restored before deleting, so the process is no longer
            // working inside the tree being removed.
            Environment.CurrentDirectory = _previousDirectory;
            _portal.Dispose();
            try
            {
                // This deletes the parent of Root, which holds both the service and portal
                // folders. An IOException, such as a file still in use, is ignored so that cleanup
                // never fails the test.
                Directory.Delete(Path.GetDirectoryName(Root), true);
            }
            catch (IOException)
            {
            }
        }
    }
}
