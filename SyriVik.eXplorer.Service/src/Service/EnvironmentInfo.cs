/*
 * Serializable snapshot of machine, operating system, user and proxy facts, plus per-processor,
 * per-network-interface and process-name lists, with no behavior of its own.
 */
using System;
using System.Collections.Generic;

namespace SyriVik.eXplorer.Service
{
    [Serializable]
    public class EnvironmentInfo
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string OperatingSystem { get; set; }
        public string OperatingSystemServicePack { get; set; }
        public string OperatingSystemVersion { get; set; }
        public string CurrentTimeZone { get; set; }
        public bool IsPartOfDomain { get; set; }
        public ulong PhysicalMemory { get; set; }
        public bool Is64BitOperatingSystem { get; set; }
        public bool Is64BitProcess { get; set; }
        public string MachineName { get; set; }
        public int NumberOfPhysicalProcessors { get; set; }
        public int NumberOfCores { get; set; }
        public int NumberOfLogicalProcessors { get; set; }
        public string CurrentDirectory { get; set; }
        public long TotalFreeSpace { get; set; }
        public string DotNetVersion { get; set; }
        public bool UserIsAdministrator { get; set; }
        public bool UserIsLocalSystem { get; set; }

        /// <summary>
        /// These flags share their names with the ExplorerSettings flags that choose the proxy and
        /// impersonation arguments for web requests.
        /// </summary>
        public bool HasProxy { get; set; }
        public bool HasProxyAuth { get; set; }
        public bool IsServiceUser { get; set; }

        /// <summary>
        /// These are public fields rather than properties. The constructor fills each with an empty
        /// list so callers can add items without null checks, though any caller may still reassign
        /// them.
        /// </summary>
        public List<ProcessorInfo> ProcessorInfos;
        public List<NetworkInfo> NetworkInfos;
        public List<string> Processes;

        public EnvironmentInfo()
        {
            ProcessorInfos = new List<ProcessorInfo>();
            NetworkInfos = new List<NetworkInfo>();
            Processes = new List<string>();
        }
    }
}
