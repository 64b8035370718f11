namespace Explorer.Jam.Model
{
  /// <summary>
  /// The connector's answer to api/state. Status holds an ExplorerDataJamStatusEnum name.
  /// </summary>
  public class ConnectorState
  {
    public string Status { get; set; }

    public string Version { get; set; }
  }
}
