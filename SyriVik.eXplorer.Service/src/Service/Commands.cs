/*
 * Two maintenance commands. One pings the configured web server and writes its reply to the
 * custom-commands file; the other deletes command logs in the working directory. Both log and
 * swallow every exception, so callers never see a failure.
 */
using SyriVik.eXplorer.Configuration;
using System;
using System.IO;

namespace SyriVik.eXplorer.Service
{
    public class Commands
    {
        public void PingWebServer()
        {
            try
            {
                var settings = new ExplorerSettings();
                settings.Load();
                WebServices webServices = new WebServices();
                // The ping path is appended to WebServerUrl with no separator, so the setting must
                // already end with one.
                string url = string.Format("{0}ping", settings.WebServerUrl);
                string proxyServer = settings.HasProxy ? settings.ProxyServerAndPortLegacy : "";
                string user = settings.HasProxyAuth ? settings.ProxyUsername : "";
                string password = settings.HasProxyAuth ? settings.ProxyPasswordEncrypted : "";
                bool impersonate = settings.IsServiceUser;
                LoggingService.Log.Debug(string.Format("Pinging Web Server... {0}. proxyServer={1}, user={2}, password={3}, impersonate={4}", url, proxyServer, user, "*****", impersonate));
                string result = webServices.DoRequest("request", url, proxyServer, "", user, password, settings.IsServiceUser, "", null);
                LoggingService.Log.Debug("Ping Web Server returned result.");
                // The default StreamWriter constructor overwrites any earlier reply, and the file
                // is not touched when the request throws.
                using (var fileStream = new StreamWriter(Common.ServiceCustomCommandsFileName))
                {
                    fileStream.WriteLine(result);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log.Error(e);
            }
        }

        public void ClearCommandsLogs()
        {
            try
            {
                // A file that fails to delete stops the loop, leaving later matches in place.
                foreach (string file in Directory.GetFiles(".", "*.commands.log"))
                {
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log.Error(e);
            }
        }
    }
}
