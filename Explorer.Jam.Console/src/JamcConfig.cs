/*
 * Loads settings from a config.json file in the current working directory and can write them back
 * there as JSON. JamcEnvironment holds the connector's keys and id, and JamcProxy holds the proxy
 * details.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace Explorer.Jam.Console
{
    public class JamcConfig
    {
        public JamcConfig()
        {
            // Fills this instance in place from the file, so a missing or unreadable config.json
            // makes construction throw.
            JsonConvert.PopulateObject(File.ReadAllText("config.json"), this);
        }

        public JamcEnvironment Environment { get; set; }

        public void Save()
        {
            // Serializes every public property, including the proxy password, before the file is
            // overwritten.
            var config = JsonConvert.SerializeObject(this);
            File.WriteAllText("config.json", config);
        }
    }

    public class JamcEnvironment
    {
        public string RegKey { get; set; }
        public string ApiKey { get; set; }
        public string JamConnectorId { get; set; }
        public JamcProxy JamcProxy { get; set; }
    }

    public class JamcProxy
    {
        public string Host { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Port { get; set; }
    }
}
