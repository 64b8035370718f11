// Stand-in for CommandLineParser 1.9's help text (namespace CommandLine.Text); see Parser.cs.
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    /// <summary>
    /// Builds help text as plain lines: AutoBuild lets onError add lines first, then writes one
    /// line per OptionAttribute property, and DefaultParsingErrorsHandler adds the errors that
    /// Parser.StateOf reads back.
    /// </summary>
    public delegate void HandleParsingErrorsDelegate(HelpText current);

    public class HelpText
    {
        private readonly StringBuilder _text = new StringBuilder();

        /// <summary>
        /// The errors, through onError, then one line an option with its help text.
        /// </summary>
        public static HelpText AutoBuild(object options, HandleParsingErrorsDelegate onError)
        {
            var help = new HelpText();
            if (onError != null)
            {
                onError(help);
            }
            foreach (var option in options.GetType().GetProperties().Select(p => p.GetCustomAttribute<OptionAttribute>()).Where(o => o != null))
            {
                help.AddLine(string.Format("  {0,-28} {1}{2}", option, option.Required ? "Required. " : "", option.HelpText));
            }
            return help;
        }

        public static void DefaultParsingErrorsHandler(object options, HelpText current)
        {
            var state = Parser.StateOf(options);
            if (state == null || state.Errors.Count == 0)
            {
                return;
            }
            current.AddLine("ERROR(S):");
            foreach (var error in state.Errors)
            {
                current.AddLine("  " + error);
            }
        }

        public void AddLine(string line)
        {
            _text.AppendLine(line);
        }

        public override string ToString()
        {
            return _text.ToString();
        }

        public static implicit operator string(HelpText help)
        {
            return help.ToString();
        }
    }
}
