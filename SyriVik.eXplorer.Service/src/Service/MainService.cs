/*
 * Hosts the background service. On start it checks the machine identifier and hands three jobs to
 * the thread pool: a one-off upload of machine reports, a server-polling loop and an hourly
 * cleaner loop. The polling loop builds a fresh Run each cycle, carries its CheckJamc flag
 * forward, sleeps for the interval that run reports, and queues a self-update when the run asks
 * for one. Pause and continue reset and set one shared event that both loops wait on. Stop sets
 * IsStopped and then releases that event. Custom command codes trigger single actions on demand,
 * and a failure in any of them is only logged.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using SyriVik.eXplorer.Configuration;
using ExplorerSettings = SyriVik.eXplorer.Configuration.ExplorerSettings;

namespace SyriVik.eXplorer.Service
{
    public class MainService : ConsoleService
    {
        /// <summary>
        /// Custom service command codes must be in the range 128 to 255.
        /// </summary>
        private const int PingWebServerCommand = 128;
        private const int UploadEnvironmentInfoCommand = 130;
        private const int SelfUpdateCommand = 131;
        private const int IdentityUpdateCommand = 132;
        private const int CheckIdentityCommand = 133;

        /// <summary>
        /// Only Dispose reads this field, and it releases the container only when it is non-null.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Set while the service runs, reset while it is paused; both loops wait on it before each
        /// turn.
        /// </summary>
        private readonly ManualResetEvent _running = new ManualResetEvent(true);

        public MainService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // The flag is cleared before the loops are queued, so their first condition check does
            // not end them at once.
            IsStopped = false;
            base.OnStart(args);
            // Identifier errors are logged inside CheckIdentifier, so start-up goes on either way.
            CheckIdentifier();
            // All three loops run on thread-pool threads, so OnStart returns without waiting for
            // them.
            ThreadPool.QueueUserWorkItem(UploadInfo);
            ThreadPool.QueueUserWorkItem(LoopRunInfoRequests);
            ThreadPool.QueueUserWorkItem(LoopCleaner);
            var commands = new Commands();
            commands.ClearCommandsLogs();
        }

        private static void CheckIdentifier()
        {
            // A new settings instance is built here only to run its identifier check, and nothing
            // from it is kept.
            var explorerSettings = new ExplorerSettings();
            try
            {
                explorerSettings.CheckIdentifier();
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }
        }

        private static void UploadInfo(object state)
        {
            // The network, machine and environment reports go up one after another. Each is built
            // with its own SettingsManager, Network and WebServices instances.
            var networkDiscovery = new NetworkDiscovery(new SettingsManager(), new Network(), new WebServices());
            networkDiscovery.UploadNetworkInfo();
            var info = new Info(new SettingsManager(), new Network(), new WebServices());
            info.UploadInfo();
            var environmentDetector = new EnvironmentDetector(new SettingsManager(), new Network(), new WebServices());
            environmentDetector.UploadEnvironment();
        }

        private void LoopRunInfoRequests(object state)
        {
            // Starts false, and after each cycle holds whatever the previous Run left in
            // CheckJamc.
            var checkJamc = false;
            // The first server poll waits one minute after start.
            Thread.Sleep(60 * 1000);
            // WaitOne with no timeout blocks while paused and returns true once the event is set,
            // so only IsStopped can end the loop.
            while (_running.WaitOne() && !IsStopped)
            {
                var run = new Run(new SettingsManager(), new WebServices(), new Process(), new FileSystem(), new Zip())
                {
                    CheckJamc = checkJamc,
                };
                // For example, a run reporting 15 minutes gives an interval of 15 * 60 * 1000 =
                // 900000 ms.
                run.RequestAndExecute();
                // The polling interval is read after each run, so the server can change it between
                // cycles; a zero value makes the loop poll again without waiting.
                var interval = run.PollingIntervalInMinutes * 60 * 1000;
                // Carries the CheckJamc flag on to the next Run, since a new Run is built each
                // cycle.
                checkJamc = run.CheckJamc;

                // The self-update goes to its own pool thread, so polling keeps its interval while
                // the update runs.
                if (run.HasUpdateService)
                {
                    ThreadPool.QueueUserWorkItem(UpdateService);
                }
                Thread.Sleep(interval);
            }
        }

        private void LoopCleaner(object state)
        {
            while (_running.WaitOne() && !IsStopped)
            {
                // Unlike the poll loop, the first cleanup runs at once, and each later one follows
                // an hour's sleep.
                var cleaner = new Cleaner(new FileSystem());
                cleaner.Execute();
                Thread.Sleep(60 * 60 * 1000);
            }
        }

        private static void UpdateService(object state)
        {
            LoggingService.Log.Info("Updating service...");
            var selfUpdate = new SelfUpdate(new SettingsManager(), new WebServices(), new Process());
            selfUpdate.DownloadAndUpdate();
        }

        protected override void OnStop()
        {
            // IsStopped is set before the event is released, so a loop woken from a pause sees the
            // stop and leaves.
            IsStopped = true;
            _running.Set();
            base.OnStop();
        }

        /// <summary>
        /// Pause holds both loops before their next turn, and Continue lets them go on.
        /// </summary>
        protected override void OnPause()
        {
            _running.Reset();
            base.OnPause();
        }

        protected override void OnContinue()
        {
            _running.Set();
            base.OnContinue();
        }

        // Command
        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);
            switch (command)
            {
                case PingWebServerCommand:
                    try
                    {
                        // The command file is deleted before the ping is sent.
                        File.Delete(Common.ServiceCustomCommandsFileName);
                        var commands = new Commands();
                        commands.PingWebServer();
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log.Error(ex);
                    }
                    break;
                case UploadEnvironmentInfoCommand:
                    try
                    {
                        // Sends the same reports as at start-up, but runs on the thread that
                        // delivered the command rather than on a pool thread.
                        UploadInfo(null);
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log.Error(ex);
                    }
                    break;
                case SelfUpdateCommand:
                    try
                    {
                        // The command path calls Update, while the poll loop's queued update calls
                        // DownloadAndUpdate.
                        var selfUpdate = new SelfUpdate(new SettingsManager(), new WebServices(), new Process());
                        selfUpdate.Update();
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log.Error(ex);
                    }
                    break;
                case IdentityUpdateCommand:
                    try
                    {
                        // Downloads the Identity package, has the current tool vet it, and copies
                        // it into place only if every check passes.
                        var identityManager = new IdentityManager(new SettingsManager(), new WebServices(), new Process(),
                            new FileSystem(), new Zip());
                        identityManager.Update();
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log.Error(ex);
                    }
                    break;
                case CheckIdentityCommand:
                    try
                    {
                        var selfUpdate = new SelfUpdate(new SettingsManager(), new WebServices(), new Process());
                        selfUpdate.CheckIdentity();
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log.Error(ex);
                    }
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// CanPauseAndContinue lets the service control manager deliver the pause and continue
        /// calls that drive the shared event.
        /// </summary>
        private void InitializeComponent()
        {
            CanPauseAndContinue = true;
            ServiceName = @"SyriVik.eXplorer.Service";
        }
    }
}
