using System.Collections.Generic;

namespace Explorer.Jam.Model
{
  /// <summary>
  /// The connector's answer to api/deviceConfigData: one result a device asked for.
  /// </summary>
  public class DeviceConfigDataResponse
  {
    public List<Result> Results { get; set; }

    public class Result
    {
      /// <summary>
      /// Carries the DeviceIdentity the connector gave the device.
      /// </summary>
      public DeviceIdentifier DeviceIdentifier { get; set; }
    }
  }
}
