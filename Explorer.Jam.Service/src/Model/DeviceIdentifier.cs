namespace Explorer.Jam.Model
{
  /// <summary>
  /// One printer: how it is addressed, the identity the connector gave it, and what was collected
  /// for it. SerializedCounters and ErrorsMessage are Base64 text.
  /// </summary>
  public class DeviceIdentifier
  {
    public Addressing Addressing { get; set; }

    public DeviceIdentity DeviceIdentity { get; set; }

    public string SerializedCounters { get; set; }

    public string ErrorsMessage { get; set; }
  }
}
