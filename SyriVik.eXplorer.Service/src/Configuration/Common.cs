/*
 * Holds constants shared across the service: the custom command codes, which sit in the 128 to 255
 * range that Windows service custom commands use, the ping command-line switch, the expected ping
 * reply, and a command log file name.
 */
using System.Management;
using System.Runtime.Serialization.Json;

namespace SyriVik.eXplorer.Configuration
{
    public class Common
    {
        public enum ServiceCustomCommands
        {
            PingWebServer = 128,                /* 0x00000080 */
            SendNetworkInfo = 130,              /* 0x00000082 */
            UpdateService = 131,                /* 0x00000083 */
            UpdateIdentity = 132,               /* 0x00000084 */
            CheckIdentity = 133,                /* 0x00000085 */
        }

        public static string PingWebServerServiceCommand = "-command:pingwebserver";
        /// <summary>
        /// The reply includes its double quotes, so it is the JSON string form of ok rather than
        /// the bare word.
        /// </summary>
        public static string PingWebServerSuccess = "\"ok\"";

        public static string ServiceCustomCommandsFileName = "SyriVik.eXplorer.Service.command.log";
    }
}
