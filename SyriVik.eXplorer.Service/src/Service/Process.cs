/*
 * A thin wrapper over System.Diagnostics.Process that remembers the last process it started, so
 * ExitCode and WaitForExit refer to that one. Start must run before WaitForExit, which uses the
 * stored process directly.
 */
using System.Diagnostics;

namespace SyriVik.eXplorer.Service
{
    public class Process : IProcess
    {
        private System.Diagnostics.Process _process;

        public void Start(ProcessStartInfo processStartInfo)
        {
            _process = System.Diagnostics.Process.Start(processStartInfo);
        }

        public bool IsRunning(string processName)
        {
            // The name is matched without the .exe extension; any number of matches counts as
            // running.
            if (System.Diagnostics.Process.GetProcessesByName(processName).Length !=0)
            {
                return true;
            }
            return false;
        }

        public int ExitCode
        {
            get
            {
                // -999 means either that no process has been started yet or that the last one is
                // still running.
                return _process != null && _process.HasExited ? _process.ExitCode : -999;
            }
        }

        public void WaitForExit(int milliseconds)
        {
            _process.WaitForExit(milliseconds);
        }
    }
}
