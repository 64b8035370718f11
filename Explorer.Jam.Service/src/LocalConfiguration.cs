/*
 * Reads string settings from the application's appSettings, turning missing or blank values into
 * null. It can also write a new jamcApiTimeout to the executable's config file and reload the
 * section, so that later reads of JamcApiTimeout return the saved value.
 */
using System.Configuration;
using System.Linq;

namespace Explorer.Jam.Service
{
  public class LocalConfiguration: ILocalConfiguration
  {
    public string GetNullIfEmpty(string value)
    {
      if (value == null)
      {
        return null;
      }

      // Whitespace-only values such as "  " become null, while " x " is returned untrimmed.
      if (string.IsNullOrWhiteSpace(value))
      {
        return null;
      }

      return value;
    }

    public string CsvPath
    {
      get
      {
        return GetNullIfEmpty(ConfigurationManager.AppSettings["csvPath"]);
      }
    }

    public string ApiKey
    {
      get
      {
        return GetNullIfEmpty(ConfigurationManager.AppSettings["apiKey"]);
      }
    }

    public string JamcApiUrl
    {
      get
      {
        return GetNullIfEmpty(ConfigurationManager.AppSettings["jamcApiUrl"]);
      }
    }

    public string JamcApiTimeout
    {
      get
      {
        return GetNullIfEmpty(ConfigurationManager.AppSettings["jamcApiTimeout"]);
      }
    }

    public void UpdateJamcApiTimeout(string timeout)
    {
      // A blank timeout is ignored, leaving any stored value unchanged.
      if (string.IsNullOrWhiteSpace(timeout)) return;

      var exeConfigurationFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
      // Adds the key when it is absent and otherwise overwrites its value, so one entry is kept.
      // The value is stored as given, with no check that it is numeric.
      if (exeConfigurationFile.AppSettings.Settings.AllKeys.All(s => s != "jamcApiTimeout"))
      {
        exeConfigurationFile.AppSettings.Settings.Add("jamcApiTimeout", timeout);
      }
      else
      {
        exeConfigurationFile.AppSettings.Settings["jamcApiTimeout"].Value = timeout;
      }

      exeConfigurationFile.Save();

      // Without this refresh, ConfigurationManager would keep returning the cached value that was
      // read before the save.
      ConfigurationManager.RefreshSection("appSettings");
    }
  }
}
