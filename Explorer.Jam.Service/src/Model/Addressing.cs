namespace Explorer.Jam.Model
{
  /// <summary>
  /// A printer's addresses as read from the CSV, in lower case.
  /// </summary>
  public class Addressing
  {
    public string IPAddress { get; set; }

    public string SerialNumber { get; set; }

    public string MacAddress { get; set; }
  }
}
