// Stand-in for the service manager program (SyriVik.eXplorer.Service.Manager.exe) that the service
// starts to move itself to another portal. It is not the real program: it knows one verb,
// "changeweburl URL", which writes URL as webServerUrl into SyriVik.eXplorer.Service.exe.config in
// the current folder and exits with 0; anything else exits with 2.
using System;
using System.Configuration;

namespace Stubs.Manager
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !string.Equals(args[0], "changeweburl", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("usage: SyriVik.eXplorer.Service.Manager.exe changeweburl URL");
                return 2;
            }
            var config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = "SyriVik.eXplorer.Service.exe.config" },
                ConfigurationUserLevel.None);
            config.AppSettings.Settings["webServerUrl"].Value = args[1];
            config.Save(ConfigurationSaveMode.Minimal);
            return 0;
        }
    }
}
