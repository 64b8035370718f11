namespace Explorer.Jam.Model
{
  /// <summary>
  /// The connector status, as the connector names it in api/state or as the console sets it. Its
  /// number is the console's exit code; 0 is left for rejected parameters. The names keep their
  /// own spelling, since statuses are compared and sent by name.
  /// </summary>
  public enum ExplorerDataJamStatusEnum
  {
    UnknownStatus = 1,
    RunningAsService,
    RunningAsUser,
    RunningAsUserNotRegistered,
    RunningAsUserWithoutSecureValuesOnRegKey,
    RunningAsUserWitoutRegkey,
    RunningAsUserWitoutApikey,
    RunningAsServiceWithoutInternet,
    RunningAsServiceNotAccessibleFromEx,
    JamServiceNotInstalledExecutedManually,
  }
}
