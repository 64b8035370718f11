// Stand-in for the CommandLineParser 1.9 library (namespace CommandLine): no registry here serves its
// 1.9 surface, only 2.x, whose API differs. It holds only what the console's Options.cs and
// Program.cs use, written from those callers: properties marked with OptionAttribute are filled from
// "-c X", "--customercode X" or "--customercode=X"; an unknown option, an option without its value
// and a required option that is missing are recorded as errors in the [ParserState] property, and
// "--help" or any error writes the [HelpOption] method's text to the parser's help writer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(char shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public OptionAttribute(string longName)
        {
            LongName = longName;
        }

        public char? ShortName { get; private set; }

        public string LongName { get; private set; }

        public bool Required { get; set; }

        public string HelpText { get; set; }

        /// <summary>"-c, --customercode" or "--mpsurl".</summary>
        public override string ToString()
        {
            return ShortName.HasValue ? string.Format("-{0}, --{1}", ShortName, LongName) : "--" + LongName;
        }
    }

    /// <summary>Marks the IParserState property that receives the parsing errors.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ParserStateAttribute : Attribute
    {
    }

    /// <summary>Marks the method that returns the help text.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HelpOptionAttribute : Attribute
    {
    }

    public interface IParserState
    {
        IList<ParsingError> Errors { get; }
    }

    public class ParsingError
    {
        public ParsingError(string option, string message)
        {
            Option = option;
            Message = message;
        }

        public string Option { get; private set; }

        public string Message { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Option, Message);
        }
    }

    public class Parser
    {
        private class ParserState : IParserState
        {
            private readonly List<ParsingError> _errors = new List<ParsingError>();

            public IList<ParsingError> Errors
            {
                get { return _errors; }
            }
        }

        /// <summary>Writes help and errors to the standard error stream.</summary>
        public static readonly Parser Default = new Parser(Console.Error);

        private readonly TextWriter _helpWriter;

        public Parser(TextWriter helpWriter)
        {
            _helpWriter = helpWriter;
        }

        /// <summary>
        /// Fills the options object from the arguments; false when an error was recorded or help
        /// was asked for.
        /// </summary>
        public bool ParseArguments(string[] args, object options)
        {
            var properties = options.GetType().GetProperties()
                .Select(p => new { Property = p, Option = p.GetCustomAttribute<OptionAttribute>() })
                .Where(p => p.Option != null).ToList();
            var state = new ParserState();
            var given = new HashSet<PropertyInfo>();
            var help = false;

            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                string value = null;
                OptionAttribute option;
                PropertyInfo property;
                if (arg.StartsWith("--"))
                {
                    var name = arg.Substring(2);
                    var equals = name.IndexOf('=');
                    if (equals >= 0)
                    {
                        value = name.Substring(equals + 1);
                        name = name.Substring(0, equals);
                    }
                    if (name == "help")
                    {
                        help = true;
                        continue;
                    }
                    var match = properties.FirstOrDefault(p => p.Option.LongName == name);
                    option = match?.Option;
                    property = match?.Property;
                }
                else if (arg.Length > 1 && arg[0] == '-')
                {
                    var match = properties.FirstOrDefault(p => p.Option.ShortName == arg[1]);
                    if (arg.Length > 2)
                    {
                        value = arg.Substring(2);
                    }
                    option = match?.Option;
                    property = match?.Property;
                }
                else
                {
                    state.Errors.Add(new ParsingError(arg, "is not an option"));
                    continue;
                }

                if (option == null)
                {
                    state.Errors.Add(new ParsingError(arg, "is not a known option"));
                    continue;
                }
                if (value == null)
                {
                    if (i + 1 >= args.Length)
                    {
                        state.Errors.Add(new ParsingError(option.ToString(), "needs a value"));
                        continue;
                    }
                    value = args[++i];
                }
                property.SetValue(options, value);
                given.Add(property);
            }

            foreach (var missing in properties.Where(p => p.Option.Required && !given.Contains(p.Property)))
            {
                state.Errors.Add(new ParsingError(missing.Option.ToString(), "required option is missing"));
            }

            var stateProperty = options.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ParserStateAttribute>() != null);
            if (stateProperty != null)
            {
                stateProperty.SetValue(options, state);
            }

            if (help || state.Errors.Count > 0)
            {
                var helpMethod = options.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<HelpOptionAttribute>() != null);
                if (helpMethod != null && _helpWriter != null)
                {
                    _helpWriter.WriteLine(helpMethod.Invoke(options, null));
                }
                return false;
            }
            return true;
        }

        internal static IParserState StateOf(object options)
        {
            var stateProperty = options.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ParserStateAttribute>() != null);
            return stateProperty != null ? stateProperty.GetValue(options) as IParserState : null;
        }
    }
}
