namespace Explorer.Jam.Model
{
  /// <summary>
  /// The connector's answer to a registration. ConnectorId is read as text and parsed by the
  /// caller.
  /// </summary>
  public class RegistrationResponse
  {
    public string ApiKey { get; set; }

    public string ConnectorId { get; set; }
  }
}
