/*
 * Builds two XML reports and uploads each one to the configured web server as a single-file
 * multipart form. UploadInfo describes this machine, the service assembly and the Identity
 * executable. CheckUrls sends a HEAD request to each address in _urls, through the configured
 * proxy when one is set, and records a status or error message for each address. Both pass their
 * document through CreateBytes to get the body and its Content-Type value, then send it with
 * DoRequest. Failures are logged instead of reaching the caller.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using SyriVik.eXplorer.Configuration;
using ExplorerSettings = SyriVik.eXplorer.Configuration.ExplorerSettings;

namespace SyriVik.eXplorer.Service
{
    public class Info
    {
        private readonly ISettingsManager _settingsManager;
        private readonly INetwork _network;
        private readonly IWebServices _webServices;

        /// <summary>
        /// CreateXmlDocumentCheckUrls probes these in order and writes one Url element per entry.
        /// Each probe can wait up to ten seconds, so if all 24 time out, CheckUrls takes at least
        /// four minutes.
        /// </summary>
        private string[] _urls = new []
        {
            "https://portal.fleetvendor.example",
            "https://watch.fleetvendor.example",
            "https://media.fleetvendor.example/images/_donotremove.png",
            "https://cdn1.fleetvendor.example/d9v9zn2ect/echo.json",
            "https://cdn2.fleetvendor.example/d9v9zn2ect/echo.json",
            "https://dca.fleetvendor.example",
            "https://usdca.fleetvendor.example",
            "https://hpsdse.fleetvendor.example",
            "https://hpsdsactioncenter.com",
            "https://hpsds.fleetvendor.example",
            "https://ushpsdse.fleetvendor.example",
            "https://ushpsds.fleetvendor.example",
            "https://api.fleetvendor.example",
            "https://jamanagement.hp.com",
            "https://connectivity.pod1.avatar.ext.hp.com:443/avatar/v1/entities/connectivityconfig",
            "https://ews.hpjamservices.com",
            "http://crl.sca1b.amazontrust.com/sca1b.crl",
            "https://registration.pod1.avatar.ext.hp.com:443/avatar/v1/entities/credentials",
            "http://sd.symcb.com/sd.crl",
            "http://svrsecure-g3-crl.verisign.com/SVRSecureG3.crl",
            "http://crl3.digicert.com/DigiCertGlobalG2TLSRSASHA2562020CA1.crl",
            "http://crl4.digicert.com/DigiCertGlobalG2TLSRSASHA2562020CA1.crl",
            "https://eu.jamanagement.hp.com",
            "https://eu.ews.hpjamservices.com",
        };

        /// <summary>
        /// Null dependencies are only logged, and the object is still built. A later use of one
        /// throws inside the callers' try blocks, so that report is skipped or that value is left
        /// empty.
        /// </summary>
        public Info(ISettingsManager settingsManager, INetwork network, IWebServices webServices)
        {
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

        public void UploadInfo()
        {
            var systemName = "";
            try
            {
                systemName = System.Environment.MachineName;
            }
            catch (Exception)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
            }
            try
            {
                var explorerSettings = _settingsManager.LoadExplorerSettings();

                var xmlDocument = CreateXmlDocument(systemName);
                // A new GUID in D format (32 hex digits in 8-4-4-4-12 groups with hyphens) names
                // each upload, so successive uploads get different names.
                var fileName = System.Guid.NewGuid().ToString("D") + ".xml";

                string boundaryHeader;
                // The body's delimiters match only the boundary named in boundaryHeader, so the
                // two must travel in the same request.
                var bytes = CreateBytes(xmlDocument, fileName, out boundaryHeader);

                var requestUrl = $"{explorerSettings.WebServerUrl}PostInfo?systemname={systemName}&identifier={explorerSettings.Identifier}";
                LoggingService.Log.Debug($"Requesting to {requestUrl}");
                var result = _webServices.DoRequest(
                    action: "uploaddata",
                    requestUrl: requestUrl,
                    proxyServerAndPort: explorerSettings.HasProxy ? explorerSettings.ProxyServerAndPortLegacy : "",
                    fileName: fileName,
                    proxyUsername: explorerSettings.HasProxyAuth ? explorerSettings.ProxyUsername : "",
                    proxyPassword: explorerSettings.HasProxyAuth ? explorerSettings.ProxyPasswordEncrypted : "",
                    useServiceCredentials: explorerSettings.IsServiceUser,
                    boundaryHeader: boundaryHeader,
                    bytes: bytes);

                LoggingService.Log.Debug($"Request to {requestUrl} returned {result}.");
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }
        }

        public void CheckUrls()
        {
            var systemName = "";
            try
            {
                systemName = System.Environment.MachineName;
            }
            catch (Exception)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
            }
            try
            {
                var explorerSettings = _settingsManager.LoadExplorerSettings();

                var xmlDocument = CreateXmlDocumentCheckUrls(systemName);
                // For customer C1 and identifier 42, the name is C1_42_urls.info. An empty
                // Customers list throws here, after the probes have already run, and the catch
                // below logs it without uploading.
                var fileName = $"{explorerSettings.Customers[0]}_{explorerSettings.Identifier}_urls.info";

                string boundaryHeader;
                var bytes = CreateBytes(xmlDocument, fileName, out boundaryHeader);

                var requestUrl = $"{explorerSettings.WebServerUrl}PostEnvironmentInfo?systemname={systemName}&identifier={explorerSettings.Identifier}";
                LoggingService.Log.Debug($"Requesting to {requestUrl}");
                var result = _webServices.DoRequest(
                    action: "uploaddata",
                    requestUrl: requestUrl,
                    proxyServerAndPort: explorerSettings.HasProxy ? explorerSettings.ProxyServerAndPortLegacy : "",
                    fileName: fileName,
                    proxyUsername: explorerSettings.HasProxyAuth ? explorerSettings.ProxyUsername : "",
                    proxyPassword: explorerSettings.HasProxyAuth ? explorerSettings.ProxyPasswordEncrypted : "",
                    useServiceCredentials: explorerSettings.IsServiceUser,
                    boundaryHeader: boundaryHeader,
                    bytes: bytes);

                LoggingService.Log.Debug($"Request to {requestUrl} returned {result}.");
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }
        }

        /// <summary>
        /// Each section has its own try, so a failure leaves that section empty or partial while
        /// the rest of the document is still filled.
        /// </summary>
        private XmlDocument CreateXmlDocument(string systemName)
        {
            var xmlDocument = new XmlDocument { XmlResolver = null };
            var xmlRoot = (XmlElement)xmlDocument.AppendChild(xmlDocument.CreateElement("Info"));
            // Stays empty if GetMachineIp throws, so the Ip element is written with no text.
            var ipOfTheMachine = "";
            try
            {
                ipOfTheMachine = _network.GetMachineIp();
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }
            var xmlNodeMachine = xmlRoot.AppendChild(xmlDocument.CreateElement("Machine"));
            xmlNodeMachine.AppendChild(xmlDocument.CreateElement("SystemName")).InnerText = systemName;
            xmlNodeMachine.AppendChild(xmlDocument.CreateElement("Ip")).InnerText = ipOfTheMachine;
            var xmlNodeService = xmlRoot.AppendChild(xmlDocument.CreateElement("Service"));
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                var version = assembly.GetName().Version;
                xmlNodeService.AppendChild(xmlDocument.CreateElement("BuildNumber")).InnerText = version.ToString();

                var filePath = assembly.Location;
                if (filePath != null)
                {
                    // BuildDate is the assembly file's last write time, not a value stored in the
                    // assembly, written as yyyy-MM-dd HH:mm:ss in the invariant culture.
                    var buildDate = File.GetLastWriteTime(filePath);
                    xmlNodeService.AppendChild(xmlDocument.CreateElement("BuildDate")).InnerText = string.Format(
                        CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss}", buildDate);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }

            #region Identity

            try
            {
                // Looks for the Identity executable beside this assembly, not in the current
                // directory. When it is absent, the document is returned with no Identity element.
                var fullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SyriVik.eXplorer.Identity.exe");
                if (!File.Exists(fullPath))
                {
                    LoggingService.Log.Info($"Identity not found.");
                    return xmlDocument;
                }
                var exeFileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(fullPath);
                // The elements are appended before the right-hand side is evaluated. If
                // FileVersion is null, the exception is logged and an empty BuildNumber remains.
                xmlRoot.AppendChild(xmlDocument.CreateElement("Identity")).AppendChild(xmlDocument.CreateElement("BuildNumber")).InnerText = exeFileVersion.FileVersion.ToString();
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }

            #endregion

            return xmlDocument;
        }

        private XmlDocument CreateXmlDocumentCheckUrls(string systemName)
        {
            // These settings are loaded separately from the caller's copy and are used here only
            // for the proxy.
            var explorerSettings = _settingsManager.LoadExplorerSettings();
            var xmlDocument = new XmlDocument { XmlResolver = null };
            var xmlRoot = (XmlElement)xmlDocument.AppendChild(xmlDocument.CreateElement("CheckUrls"));
            var xmlNodeMachine = xmlRoot.AppendChild(xmlDocument.CreateElement("Machine"));
            xmlNodeMachine.AppendChild(xmlDocument.CreateElement("SystemName")).InnerText = systemName;
#pragma warning disable 618
            var xmlNodeUrls = xmlRoot.AppendChild(xmlDocument.CreateElement("Urls"));
#pragma warning restore 618
            foreach (var url in this._urls)
            {
                var request = (HttpWebRequest)HttpWebRequest.Create(url);
                // Each probe is a HEAD request with a 10-second timeout, so only the status line
                // and headers are fetched.
                request.Timeout = 10 * 1000;
                request.Method = "HEAD";

                if (explorerSettings.HasProxy)
                {
                    if (string.IsNullOrEmpty(explorerSettings.ProxyServer))
                    {
                        // With a proxy enabled but no server named, the system's default proxy is
                        // used.
                        request.Proxy = WebRequest.DefaultWebProxy;
                    }
                    else
                    {
                        // ProxyServer holds host and port joined by '-' and is split at the last
                        // '-': my-proxy-3128 gives port 3128 and host my-proxy. A value with no
                        // '-' or a non-numeric port throws an exception that is not a
                        // WebException. That ends the probing, and CheckUrls' catch logs it.
                        var port = explorerSettings.ProxyServer.Split('-').LastOrDefault();
                        request.Proxy = new WebProxy(explorerSettings.ProxyServer.Substring(0, explorerSettings.ProxyServer.Length - port.Length - 1), Convert.ToInt32(port));
                    }

                    if (explorerSettings.IsServiceUser)
                    {
                        var uri = new Uri("http://tempuri.org/");
                        var credential = CredentialCache.DefaultCredentials.GetCredential(uri, "Basic");
                        request.Proxy.Credentials = credential;
                    }
                    else if (!string.IsNullOrEmpty(explorerSettings.ProxyUsername) && !string.IsNullOrEmpty(explorerSettings.ProxyPassword))
                    {
                        if (explorerSettings.ProxyUsername.IndexOf("\\", StringComparison.Ordinal) > 0)
                        {
                            request.Proxy.Credentials = new NetworkCredential(explorerSettings.ProxyUsername.Split('\\')[1], explorerSettings.ProxyPassword);
                        }
                        else
                        {
                            request.Proxy.Credentials = new NetworkCredential(explorerSettings.ProxyUsername, explorerSettings.ProxyPassword);
                        }
                    }
                }

                // Address is written before the request, so a failed probe still shows which
                // address it was.
                var xmlNodeUrl = xmlNodeUrls.AppendChild(xmlDocument.CreateElement("Url"));
                try
                {
                    xmlNodeUrl.AppendChild(xmlDocument.CreateElement("Address")).InnerText = url;
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // On success StatusCode holds the enum name, such as OK. HTTP error codes
                        // make GetResponse throw, so those arrive in the catch below.
                        xmlNodeUrl.AppendChild(xmlDocument.CreateElement("StatusCode")).InnerText = response.StatusCode.ToString();
                    }
                }
                catch (WebException ex)
                {
                    // The exception message takes the place of a status code, for example on a
                    // timeout or an HTTP error status.
                    xmlNodeUrl.AppendChild(xmlDocument.CreateElement("StatusCode")).InnerText = ex.Message;
                }

            }
            return xmlDocument;
        }

        /// <summary>
        /// Wraps the document's UTF-8 XML in a one-part multipart body. The part has a delimiter
        /// line, a Content-Disposition naming the field file with fileName, an octet-stream type, a
        /// blank line, the payload, CRLF, and a closing delimiter ending in --. The hex tick suffix
        /// is computed once so the header and body agree.
        /// </summary>
        public static byte[] CreateBytes(XmlDocument doc, string fileName, out string boundaryHeader)
        {
            var bytesArray = System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);

            var datetimeSufix = DateTime.Now.Ticks.ToString("x");
            boundaryHeader = "multipart/form-data; boundary=---------------------------" + datetimeSufix;
            // Delimiter lines carry two more hyphens than the header's boundary; these are the --
            // that multipart puts before each boundary.
            var boundary = string.Format("-----------------------------{0}\r\n", datetimeSufix);
            var bytes = new System.Collections.Generic.List<byte>();
            var firstPart = string.Concat(
                boundary,
                string.Format("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\nContent-Type: application/octet-stream\r\n\r\n", fileName)
                );
            bytes.AddRange(System.Text.Encoding.UTF8.GetBytes(firstPart));
            bytes.AddRange(bytesArray);
            bytes.AddRange(System.Text.Encoding.UTF8.GetBytes("\r\n"));
            bytes.AddRange(System.Text.Encoding.UTF8.GetBytes(string.Format("-----------------------------{0}--\r\n", datetimeSufix)));
            return bytes.ToArray();
        }

        /// <summary>
        /// Uses the same framing as CreateBytes, but the payload is any byte sequence copied as
        /// given, with no XML or encoding step.
        /// </summary>
        public static byte[] GetBoundary(System.Collections.Generic.IEnumerable<byte> bytes, string fileName, out string boundaryHeader)
        {
            var datetimeSufix = DateTime.Now.Ticks.ToString("x");
            boundaryHeader = "multipart/form-data; boundary=---------------------------" + datetimeSufix;
            var boundary = string.Format("-----------------------------{0}\r\n", datetimeSufix);
            var result = new System.Collections.Generic.List<byte>();
            var firstPart = string.Concat(
                boundary,
                string.Format("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\nContent-Type: application/octet-stream\r\n\r\n", fileName)
                );
            result.AddRange(System.Text.Encoding.UTF8.GetBytes(firstPart));
            result.AddRange(bytes);
            result.AddRange(System.Text.Encoding.UTF8.GetBytes("\r\n"));
            result.AddRange(System.Text.Encoding.UTF8.GetBytes(string.Format("-----------------------------{0}--\r\n", datetimeSufix)));
            return result.ToArray();
        }
    }
}
