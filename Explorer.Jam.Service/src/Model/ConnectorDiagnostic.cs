namespace Explorer.Jam.Model
{
  /// <summary>
  /// The connector's answer to api/diagnostics/ConnectionTest. A Result of "Error" comes with the
  /// failed Action, such as "ErrorNoInternet".
  /// </summary>
  public class ConnectorDiagnostic
  {
    public string Result { get; set; }

    public string Action { get; set; }
  }
}
