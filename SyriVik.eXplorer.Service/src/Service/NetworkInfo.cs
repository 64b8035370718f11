/*
 * Plain holder for one network interface's name, type and addresses, all as strings.
 */
namespace SyriVik.eXplorer.Service
{
    public class NetworkInfo
    {
        public string IPAddresses { get; set; }
        public string NetworkInterface { get; set; }
        public string NetworkInterfaceType { get; set; }
    }
}
