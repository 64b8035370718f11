/*
 * Holds a device identity that consists solely of a settable identifier.
 */
namespace Explorer.Jam.Model
{
  public class DeviceIdentity
  {
    public string DeviceId { get; set; }
  }
}
