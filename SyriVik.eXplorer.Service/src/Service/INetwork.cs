namespace SyriVik.eXplorer.Service
{
  using System.Collections.Generic;
  using Microsoft.Win32;

  /// <summary>
  /// Network Implementation Interface
  /// </summary>
  public interface INetwork
  {
    /// <summary>
    /// Gets the machine IP.
    /// </summary>
    /// <returns></returns>
    string GetMachineIp();

    /// <summary>
    /// Gets the network info.
    /// </summary>
    /// <returns></returns>
    IEnumerable<IpAddressInfo> GetNetworkInfo();
  }
}
