/*
 * Reads the local host's IPv4 addresses in two ways. GetMachineIp joins every IPv4 address that
 * DNS returns for the host name. GetNetworkInfo keeps only the addresses that also sit on an up,
 * non-loopback interface, and pairs each one with its subnet mask. Neither method keeps state
 * between calls.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SyriVik.eXplorer.Service
{
    public class Network : INetwork
    {
        public string GetMachineIp()
        {
            var ipAddress = "";
            IPAddress[] addresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            foreach (IPAddress address in addresses)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddress = string.Format("{0}{1};", ipAddress, address);
                }
            }

            // Drops the final separator. With no IPv4 address the result stays an empty string.
            if (ipAddress.EndsWith(";"))
            {
                ipAddress = ipAddress.Substring(0, ipAddress.Length - 1);
            }
            return ipAddress;
        }

        public IEnumerable<IpAddressInfo> GetNetworkInfo()
        {
            var zeroConf = new IPAddress(0L);

            var hostAddresses = Dns.GetHostAddresses(Dns.GetHostName());

            // Kept addresses must be IPv4, belong to an interface that is up, known and not
            // loopback, and also appear among the DNS addresses for the host name.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(network => network.OperationalStatus == OperationalStatus.Up)
                .Where(network => network.NetworkInterfaceType != NetworkInterfaceType.Unknown)
                .Where(network => network.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(network => network.GetIPProperties())
                .Where(ipProps => ipProps.GatewayAddresses.All(gateway => !gateway.Address.Equals(zeroConf)))
                .SelectMany(ipProps => ipProps.UnicastAddresses.Where(ucAddress => hostAddresses.Contains(ucAddress.Address)))
                .Where(ucAddress => hostAddresses.Contains(ucAddress.Address) &&
                                                      ucAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(ip => new IpAddressInfo { IpAddress = ip.Address, Mask = ip.IPv4Mask }).ToList();
        }
    }
}
