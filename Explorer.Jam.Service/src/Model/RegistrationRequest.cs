namespace Explorer.Jam.Model
{
  /// <summary>
  /// The body of the connector's api/settings/isv registration call: the proxy settings and the
  /// ISV API key.
  /// </summary>
  public class RegistrationRequest : UpdateRegistrationRequest
  {
    public string IsvApiKey { get; set; }
  }
}
