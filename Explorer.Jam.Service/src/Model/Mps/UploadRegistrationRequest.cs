namespace Explorer.Jam.Model.Mps
{
  /// <summary>
  /// The body of the portal's UpdateJamcRegistration call. ApiKey is encrypted.
  /// </summary>
  public class UploadRegistrationRequest
  {
    public string CustomerCode { get; set; }

    public string ExplorerDataIdentifier { get; set; }

    public int? ConnectorId { get; set; }

    public string ApiKey { get; set; }
  }
}
