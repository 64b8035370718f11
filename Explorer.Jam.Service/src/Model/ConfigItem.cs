/*
 * Holds a configuration entry that consists solely of a settable name.
 */
namespace Explorer.Jam.Model
{
  public class ConfigItem
  {
    public string Name { get; set; }
  }
}
