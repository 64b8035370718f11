/*
 * Loads ExplorerSettings through its Load method; if loading throws, the error is logged and a
 * new, unloaded ExplorerSettings is returned, so callers never receive null.
 */
using System;
using SyriVik.eXplorer.Configuration;

namespace SyriVik.eXplorer.Service
{
    public class SettingsManager : ISettingsManager
    {
        public ExplorerSettings LoadExplorerSettings()
        {
            try
            {
                var settings = new ExplorerSettings();
                settings.Load();
                return settings;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex);
            }

            return new ExplorerSettings();
        }
    }
}
