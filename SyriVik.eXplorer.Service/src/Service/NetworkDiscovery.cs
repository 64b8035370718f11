/*
 * Collects the configured customer codes and the host's IPv4 addresses with masks, and writes them
 * into one XML document. That document is wrapped as the single file part of a multipart/form-data
 * body and posted to the server's PostNetworkDiscovery endpoint, along with the machine name and
 * identifier. UploadNetworkInfo drives the sequence and CreateXmlDocument pulls the addresses from
 * the injected INetwork. CreateBytes builds the body together with the matching Content-Type
 * header; both must be sent together because the boundary is generated anew on each call. Failures
 * are logged and never thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using SyriVik.eXplorer.Configuration;

namespace SyriVik.eXplorer.Service
{
    public class NetworkDiscovery
    {
        private readonly ISettingsManager _settingsManager;
        private readonly INetwork _network;
        private readonly IWebServices _webServices;

        public NetworkDiscovery(ISettingsManager settingsManager, INetwork network, IWebServices webServices)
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

        public void UploadNetworkInfo()
        {
            string systemName = "";

            try
            {
                // If the name cannot be read, the upload still proceeds with an empty systemname.
                systemName = Environment.MachineName;
            }
            catch (Exception)
            {
                LoggingService.Log.Debug("Cannot obtain MachineName.");
            }

            try
            {
                var settings = _settingsManager.LoadExplorerSettings();

                // Nothing is built or sent when no customer is configured.
                if (settings.Customers.Count == 0)
                {
                    LoggingService.Log.Warn("No customer found in settings.");
                    return;
                }

                XmlDocument xmlNetworkInfos = CreateXmlDocument(settings.Customers);

                // The "D" format gives the hyphenated 36-character GUID, so every upload uses a
                // different file name ending in .xml.
                string fileName = Guid.NewGuid().ToString("D") + ".xml";
                string boundaryHeader;
                // boundaryHeader is returned by CreateBytes and must be sent as the request
                // content type, because it names the boundary that separates the body.
                byte[] bytes = CreateBytes(xmlNetworkInfos, fileName, out boundaryHeader);

                var url = String.Format("{0}PostNetworkDiscovery?systemname={1}&identifier={2}", settings.WebServerUrl,
                                        systemName, settings.Identifier);
                LoggingService.Log.Debug(String.Format("Requesting to {0}", url));

                // The proxy address and credentials are passed only when the matching settings
                // flags are set; otherwise empty strings go in their place.
                var result = _webServices.DoRequest("uploaddata", url,
                    settings.HasProxy ? settings.ProxyServerAndPortLegacy : "",
                    fileName,
                    settings.HasProxyAuth ? settings.ProxyUsername : "",
                    settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "",
                    settings.IsServiceUser,
                    boundaryHeader,
                    bytes);
                LoggingService.Log.Debug(String.Format("Request to {0} returned {1}.", url, result));
            }
            catch (Exception ex)
            {
                // Any failure while loading settings, building the XML or sending is logged here
                // and goes no further.
                LoggingService.Log.Error(ex);
            }
        }

        private XmlDocument CreateXmlDocument(IEnumerable<string> customerCodes)
        {
            // Create a new XmlDocument
            var doc = new XmlDocument { XmlResolver = null };

            // Resulting shape: a NetworkInfo root holding a Customers list of Customer text
            // elements, then an Addresses list of Address elements, each with IP and SubnetMask
            // children.
            var xmlNetworkInfos = (XmlElement)doc.AppendChild(doc.CreateElement("NetworkInfo"));

            var addresses = _network.GetNetworkInfo();


            XmlNode customerCodesNode = xmlNetworkInfos.AppendChild(doc.CreateElement("Customers"));
            // Customer codes are written in the order the settings hold them; an empty sequence
            // leaves an empty Customers element.
            foreach (string customerCode in customerCodes)
            {
                XmlNode node = customerCodesNode.AppendChild(doc.CreateElement("Customer"));
                node.InnerText = customerCode;
            }

            XmlNode addressesNode = xmlNetworkInfos.AppendChild(doc.CreateElement("Addresses"));
            foreach (var ipAddressInfo in addresses)
            {
                XmlNode node = addressesNode.AppendChild(doc.CreateElement("Address"));
                XmlNode ipAddressNode = node.AppendChild(doc.CreateElement("IP"));
                // A null address or mask is written as an empty element rather than left out, so
                // every Address keeps both children.
                ipAddressNode.InnerText = (ipAddressInfo.IpAddress == null) ? "" : ipAddressInfo.IpAddress.ToString();

                XmlNode subnetMaskNode = node.AppendChild(doc.CreateElement("SubnetMask"));
                subnetMaskNode.InnerText = (ipAddressInfo.Mask == null) ? "" : ipAddressInfo.Mask.ToString();
            }

            return doc;
        }

        private static byte[] CreateBytes(XmlDocument doc, string fileName, out string boundaryHeader)
        {
            // OuterXml holds only the elements built above, with no XML declaration, and is
            // encoded as UTF-8.
            var bytes = Encoding.UTF8.GetBytes(doc.OuterXml);

            const string boundaryPrefix = "-----------------------------";
            // The boundary is the current tick count in hex. The delimiter lines in the body use
            // boundaryPrefix, which must equal two dashes followed by the dash run in the header,
            // because a multipart delimiter is "--" plus the boundary.
            string boundary = DateTime.Now.Ticks.ToString("x");
            boundaryHeader = "multipart/form-data; boundary=---------------------------" + boundary;
            string boundaryPart = boundaryPrefix + boundary + "\r\n";

            var dataBytes = new List<byte>();

            // A single part named "file" that carries the GUID file name. Its headers end with a
            // blank line, and the XML bytes follow directly after it.
            string allPartsHeader = boundaryPart +
                String.Format("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\nContent-Type: application/octet-stream\r\n\r\n", fileName);

            dataBytes.AddRange(Encoding.UTF8.GetBytes(allPartsHeader));

            dataBytes.AddRange(bytes);

            // This CRLF belongs to the closing delimiter, not to the file content.
            dataBytes.AddRange(Encoding.UTF8.GetBytes("\r\n"));

            // The closing delimiter is the opening delimiter line with "--" appended, which ends
            // the body.
            dataBytes.AddRange(
                Encoding.UTF8.GetBytes(String.Format("{0}{1}--\r\n", boundaryPrefix, boundary)));

            return dataBytes.ToArray();
        }
    }
}
