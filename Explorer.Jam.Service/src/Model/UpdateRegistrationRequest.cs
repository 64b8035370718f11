namespace Explorer.Jam.Model
{
  /// <summary>
  /// The body of the connector's api/settings call, which sets its proxy.
  /// </summary>
  public class UpdateRegistrationRequest
  {
    public string RegistrationKey { get; set; }

    public bool UseProxy { get; set; }

    public string ProxyHost { get; set; }

    public string ProxyPort { get; set; }

    public bool UseProxyCredentials { get; set; }

    public string ProxyUserName { get; set; }

    /// <summary>
    /// Sent in plain text to the local connector.
    /// </summary>
    public string ProxyPassword { get; set; }
  }
}
