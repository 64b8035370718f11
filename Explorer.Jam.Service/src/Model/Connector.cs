using System;

namespace Explorer.Jam.Model
{
  /// <summary>
  /// A connector registration as the portal keeps it. ApiKey is encrypted.
  /// </summary>
  public class Connector
  {
    /// <summary>
    /// Null when the portal holds no registration.
    /// </summary>
    public Guid? RegKey { get; set; }

    public string ApiKey { get; set; }

    public int? ConnectorId { get; set; }
  }
}
