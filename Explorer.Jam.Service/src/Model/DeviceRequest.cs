using System.Collections.Generic;

namespace Explorer.Jam.Model
{
  /// <summary>
  /// One device of the connector's api/deviceConfigData call, with the config items asked for it.
  /// </summary>
  public class DeviceRequest
  {
    public DeviceIdentifier DeviceIdentifier { get; set; }

    public IEnumerable<ConfigItem> ConfigItems { get; set; }
  }
}
