namespace SyriVik.eXplorer.Service
{
  using SyriVik.eXplorer.Configuration;

  /// <summary>
  /// SettingsManager interface
  /// </summary>
  public interface ISettingsManager
  {
    /// <summary>
    /// Load Settings
    /// </summary>
    /// <returns>ExplorerSettings Object</returns>
    ExplorerSettings LoadExplorerSettings();
  }
}
