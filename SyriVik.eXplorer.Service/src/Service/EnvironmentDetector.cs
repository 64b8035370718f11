/*
 * Collects hardware, operating system, account, network and process details of the local Windows
 * machine through WMI and .NET environment APIs, serializes them to XML and posts the XML as a
 * multipart form upload to the configured web server. UploadEnvironment drives the whole path: it
 * fills an EnvironmentInfo, reads proxy and customer data from the settings manager, then calls
 * CreateXmlDocument and CreateBytes before handing the body and its boundary header to the web
 * service. Collection and upload sit in separate try blocks, so a failure while gathering data
 * still lets the partial record be sent, and an upload failure is only logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Xml;
using SyriVik.eXplorer.Configuration;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SyriVik.eXplorer.Service
{
    public class EnvironmentDetector
    {
        /// <summary>
        /// Source of the ExplorerSettings read on each upload: proxy data, customers, identifier
        /// and server URL.
        /// </summary>
        private readonly ISettingsManager _settingsManager;
        private readonly INetwork _network;
        /// <summary>
        /// Performs the HTTP upload; UploadEnvironment passes it the request kind, URL, proxy data,
        /// file name and multipart body.
        /// </summary>
        private readonly IWebServices _webServices;
        private string _currentDirectory;
        private string _sid;

        public EnvironmentDetector(ISettingsManager settingsManager, INetwork network, IWebServices webServices)
        {
            // These checks only log. The null is still stored, so a later call fails inside the
            // try blocks instead.
            if (settingsManager == null)
            {
                LoggingService.Log.Error("settingsManager cannot be null.");
            }
            if (network == null)
            {
                LoggingService.Log.Error("network cannot be null.");
            }
            if (webServices == null)
            {
                LoggingService.Log.Error("webServices cannot be null.");
            }
            _settingsManager = settingsManager;
            _network = network;
            _webServices = webServices;
        }

        /// <summary>
        /// Runs synchronously and returns nothing; results and errors go only to the log. Each call
        /// queries WMI again and reloads settings, so changes to either are picked up on the next
        /// call.
        /// </summary>
        public void UploadEnvironment()
        {
            var info = new EnvironmentInfo();
            try
            {
                // FirstOrDefault().ToString() throws when WMI returns no row or a null value. The
                // catch logs it and every field after that point stays unset; the partial info is
                // still uploaded.
                info.Manufacturer = new ManagementObjectSearcher("select Manufacturer from Win32_ComputerSystem").Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("Manufacturer")).FirstOrDefault().ToString();
                info.Model = new ManagementObjectSearcher("select Model from Win32_ComputerSystem").Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("Model")).FirstOrDefault().ToString();
                info.OperatingSystem = new ManagementObjectSearcher("select Caption from Win32_OperatingSystem").Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault().ToString();
                info.OperatingSystemVersion = new ManagementObjectSearcher("select Version from Win32_OperatingSystem").Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("Version")).FirstOrDefault().ToString();
                info.OperatingSystemServicePack = Environment.OSVersion.ServicePack;
                info.CurrentTimeZone = TimeZone.CurrentTimeZone.StandardName;
                // PartOfDomain comes back as a boolean whose ToString gives True or False, which
                // bool.Parse accepts.
                info.IsPartOfDomain = bool.Parse(new ManagementObjectSearcher("select PartOfDomain from Win32_ComputerSystem").Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("PartOfDomain")).FirstOrDefault().ToString());
                info.Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
                info.Is64BitProcess = Environment.Is64BitProcess;
                info.MachineName = Environment.MachineName;
                // This is one figure from Win32_ComputerSystem, while the core count below is
                // summed over the Win32_Processor rows.
                info.NumberOfPhysicalProcessors = int.Parse(new ManagementObjectSearcher("select NumberOfProcessors from Win32_ComputerSystem").Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("NumberOfProcessors")).FirstOrDefault().ToString());
                int numberOfCores = 0;
                foreach (var item in new ManagementObjectSearcher("select NumberOfCores from Win32_Processor").Get())
                {
                    // This sums over all sockets. For example, two 8-core CPUs give 16.
                    numberOfCores += int.Parse(item["NumberOfCores"].ToString());
                }
                info.NumberOfCores = numberOfCores;
                // Logical processors include hardware threads, so two 8-core CPUs with two threads
                // per core read 32 here while NumberOfCores is 16.
                info.NumberOfLogicalProcessors = int.Parse(new ManagementObjectSearcher("select NumberOfLogicalProcessors from Win32_ComputerSystem").Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("NumberOfLogicalProcessors")).FirstOrDefault().ToString());
                info.CurrentDirectory = Environment.CurrentDirectory;
                info.DotNetVersion = Environment.Version.ToString();

                ulong capacity = 0;
                var searcher = new ManagementObjectSearcher("select Capacity from Win32_PhysicalMemory");
                foreach (ManagementObject ram in searcher.Get())
                {
                    // Capacity is in bytes per module. Two 8 GiB sticks give 17179869184.
                    capacity += Convert.ToUInt64(ram.Properties["Capacity"].Value);
                }
                // Kept as ulong because module totals often pass what a 32-bit value can hold.
                info.PhysicalMemory = capacity;

                // Only the drive holding the executable is measured. TotalFreeSpace stays 0 if
                // that drive is not ready or the path is a UNC path.
                var root = Path.GetPathRoot(Assembly.GetEntryAssembly().Location);
                // Path.GetPathRoot gives a root such as C:\, and the == comparison with
                // DriveInfo.Name is exact and case-sensitive.
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady && drive.Name == root)
                    {
                        info.TotalFreeSpace = drive.TotalFreeSpace;
                    }
                }
                // Both flags describe the account this process runs under, not whoever is signed
                // in at the console.
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                info.UserIsAdministrator = principal.IsInRole(WindowsBuiltInRole.Administrator);
                info.UserIsLocalSystem = WindowsIdentity.GetCurrent().User.IsWellKnown(WellKnownSidType.LocalSystemSid);

                foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only Wi-Fi and Ethernet adapters are reported, and only their IPv4
                    // addresses.
                    if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                        networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        string addresses = string.Empty;
                        foreach (var ip in networkInterface.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                addresses += string.Format("ip={0};subnet={1}|", ip.Address, ip.IPv4Mask);
                            }
                        }
                        // Adapters are added whether they are up or down, since OperationalStatus
                        // is not checked.
                        info.NetworkInfos.Add(new NetworkInfo
                        {
                            NetworkInterface = networkInterface.Description,
                            NetworkInterfaceType = networkInterface.NetworkInterfaceType.ToString(),
                            IPAddresses = addresses
                        });
                    }
                }

                // svchost instances are left out, since there are many of them and they all share
                // one name.
                foreach (var process in System.Diagnostics.Process.GetProcesses().Where(p => p.ProcessName != "svchost"))
                {
                    // Names may repeat, with one entry per running instance.
                    info.Processes.Add(process.ProcessName);
                }

                using (ManagementObjectSearcher processorSearcher = new ManagementObjectSearcher("select * from Win32_Processor"))
                {
                    // One ProcessorInfo per Win32_Processor row. A null Name, CurrentClockSpeed or
                    // Manufacturer makes ToString throw, and collection ends here with every
                    // earlier field already set.
                    foreach (ManagementObject obj in processorSearcher.Get())
                    {
                        info.ProcessorInfos.Add(new ProcessorInfo
                        {
                            ProcessorName = obj["Name"].ToString(),
                            ProcessorClockSpeed = obj["CurrentClockSpeed"].ToString(),
                            ProcessorManufacturer = obj["Manufacturer"].ToString()
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }

            // Read again outside the first try so the URL still carries a system name when
            // collection failed early; it stays empty only if this read fails too.
            string machineName = "";
            try
            {
                machineName = Environment.MachineName;
            }
            catch (System.Exception)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
            }

            try
            {
                // A failed load or a null settings object throws into the catch below, which skips
                // the upload and logs the error.
                ExplorerSettings settings = _settingsManager.LoadExplorerSettings();
                info.HasProxy = settings.HasProxy;
                info.HasProxyAuth = settings.HasProxyAuth;
                info.IsServiceUser = settings.IsServiceUser;
                // Nothing is uploaded without a customer. Only the first customer is used, both in
                // the file name and in the query.
                if (settings.Customers != null && settings.Customers.Count > 0)
                {
                    XmlDocument xmlDocument = CreateXmlDocument(info);
                    // For example, customer ABC and identifier 42 give ABC_42.info.
                    string fileName = string.Format("{0}_{1}.info", settings.Customers[0], settings.Identifier);
                    string boundaryHeader = string.Empty;
                    byte[] bytes = CreateBytes(xmlDocument, fileName, out boundaryHeader);

                    // WebServerUrl is joined directly to the endpoint name, so it must already end
                    // with its path separator.
                    string url = string.Format("{0}PostEnvironmentInfo?SystemName={1}&Identifier={2}&customerCode={3}", settings.WebServerUrl, machineName, settings.Identifier, settings.Customers[0]);
                    LoggingService.Log.Debug(string.Format("Requesting to {0}", url));
                    // Proxy address and credentials are passed only when their flags are set,
                    // otherwise empty strings; the ProxyPasswordEncrypted value goes through as
                    // stored.
                    string result = _webServices.DoRequest("uploaddata", url,
                        settings.HasProxy ? settings.ProxyServerAndPortLegacy : "",
                        fileName,
                        settings.HasProxyAuth ? settings.ProxyUsername : "",
                        settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "",
                        settings.IsServiceUser,
                        boundaryHeader,
                        bytes);
                    // The response text is only logged and does not change what the method does
                    // next.
                    LoggingService.Log.Debug(string.Format("Request to {0} returned {1}.", url, result));
                }
            }
            catch (Exception e)
            {
                LoggingService.Log.Error(e);
            }
        }

        /// <summary>
        /// Builds a one-part multipart/form-data body: separator line, part headers naming the
        /// file, the XML, a CRLF and the closing boundary. The string returned through
        /// boundaryHeader must be sent as the request's content type with these bytes, since the
        /// receiver splits the body on that boundary.
        /// </summary>
        private static byte[] CreateBytes(XmlDocument doc, string fileName, out string boundaryHeader)
        {
            // Encoding.UTF8.GetBytes writes no byte order mark, so the part content begins
            // directly with the XML text.
            byte[] result = Encoding.UTF8.GetBytes(doc.OuterXml);

            // Tick count in hex serves as the multipart boundary. The separator adds two more
            // dashes than the header, as multipart requires.
            string boundary = DateTime.Now.Ticks.ToString("x");
            boundaryHeader = "multipart/form-data; boundary=---------------------------" + boundary;
            string boundarySeparator = string.Format("-----------------------------{0}\r\n", boundary);

            // Construction des données à envoyer
            var postData = new List<Byte>();
            // The part field is named file and its content type is application/octet-stream rather
            // than an XML type; the blank line ending this header block is required before the
            // content.
            string preData = boundarySeparator + string.Format("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\nContent-Type: application/octet-stream\r\n\r\n", fileName);
            postData.AddRange(Encoding.UTF8.GetBytes(preData));
            postData.AddRange(result);
            // This CRLF ends the content so the closing boundary starts on its own line.
            postData.AddRange(Encoding.UTF8.GetBytes("\r\n"));
            // The closing boundary ends in "--", which marks the end of the form.
            postData.AddRange(Encoding.UTF8.GetBytes(string.Format("-----------------------------{0}--\r\n", boundary)));

            // The list is copied to an array sized to the exact body length.
            return postData.ToArray();
        }

        private static byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Round-trips the object through XmlSerializer and a MemoryStream to get an XmlDocument,
        /// so the serializer's output for EnvironmentInfo defines the uploaded XML.
        /// </summary>
        private XmlDocument CreateXmlDocument(EnvironmentInfo info)
        {
            // With XmlResolver set to null, Load does not fetch external entities or DTD
            // references.
            XmlDocument xmlDocument = new XmlDocument { XmlResolver = null };
            // The serializer is built from the runtime type of info, so a subclass instance would
            // be written with its own members.
            XmlSerializer xmlSerializer = new XmlSerializer(info.GetType());
            using (var memStream = new MemoryStream())
            {
                xmlSerializer.Serialize(memStream, info);
                using (XmlReader _xmlReader = XmlReader.Create(memStream))
                {
                    // Serialize leaves the stream at its end, so it is rewound before Load or the
                    // document would be empty.
                    if (memStream.Position > 0)
                        memStream.Position = 0;
                    // Load reads the rewound stream directly.
                    xmlDocument.Load(memStream);
                }
            }
            return xmlDocument;
        }
    }
}
