/*
 * Pairs an IP address with a mask address as settable properties.
 */
using System.Net;

namespace SyriVik.eXplorer.Service
{
    public class IpAddressInfo
    {
        public IPAddress IpAddress { get; set; }

        public IPAddress Mask { get; set; }
    }
}
