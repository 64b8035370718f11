namespace Explorer.Jam.Model
{
  /// <summary>
  /// The proxy the connector and the portal are reached through, from the command line.
  /// </summary>
  public class ProxyInfo
  {
    public bool UseProxy { get; set; }

    public string ProxyHost { get; set; }

    /// <summary>
    /// Kept as given on the command line; converted to a number where a proxy is built.
    /// </summary>
    public string ProxyPort { get; set; }

    public bool UseProxyCredentials { get; set; }

    /// <summary>
    /// The running account's credentials are used instead of a user name and password.
    /// </summary>
    public bool ProxyServiceUser { get; set; }

    public string ProxyUserName { get; set; }

    /// <summary>
    /// Encrypted, as the service passes it; decrypted where it is used.
    /// </summary>
    public string ProxyPassword { get; set; }
  }
}
