/*
 * Describes the command-line options for the CommandLine parser. Program passes a new instance to
 * Parser.Default.ParseArguments, which fills the properties and records any errors in
 * LastParserState. Program then stops when errors exist. Most options are plain strings, so
 * Program decides how to read flags and numbers such as the proxy port.
 */
using CommandLine;
using CommandLine.Text;

namespace Explorer.Jam.Console
{
    public class Options
    {
        [Option('c', "customercode", Required = true, HelpText = "Add a valid customer code.")]
        public string CustomerCode { get; set; }

        [Option('i', "exploreridentifier", Required = true, HelpText = "Add a valid eXplorer data identifier")]
        public string ExplorerDataIdentifier { get; set; }

        [Option('v', "version", Required = false, HelpText = "Specify a jamc version")]
        public string JamcVersion { get; set; }

        [Option("mpsurl", Required = true, HelpText = "Add a portal url to call")]
        public string MpsUrl { get; set; }

        [Option("proxyhost", Required = false, HelpText = "Add a proxy host for the cloud connection")]
        public string ProxyHost { get; set; }

        [Option("proxyport", Required = false, HelpText = "Add a proxy host port for the cloud connection")]
        public string ProxyPort { get; set; }

        [Option("proxyusername", Required = false, HelpText = "Add a proxy username for the proxy access")]
        public string ProxyUserName { get; set; }

        [Option("proxypassword", Required = false, HelpText = "Add a proxy password for the proxy access")]
        public string ProxyPassword { get; set; }

        /// <summary>
        /// Program treats any non-empty value here as true and then uses the current user's
        /// credentials for the proxy.
        /// </summary>
        [Option("proxyserviceuser", Required = false, HelpText = "Use the current user to access the proxy")]
        public string ProxyServiceUser { get; set; }

        /// <summary>
        /// Program enables registration-only mode only when the value is exactly "1". Any other
        /// value runs the full flow.
        /// </summary>
        [Option('r', "register", Required = false, HelpText = "Execute only the JAMC registration")]
        public string Register { get; set; }

        [ParserState]
        public IParserState LastParserState { get; set; }

        [HelpOption]
        public string GetUsage()
        {
            // Builds the usage text from the option attributes and adds any parse errors recorded
            // for this instance.
            return HelpText.AutoBuild(this, current => HelpText.DefaultParsingErrorsHandler(this, current));
        }
    }
}
