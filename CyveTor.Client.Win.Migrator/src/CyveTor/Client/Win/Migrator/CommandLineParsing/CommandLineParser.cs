using System;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    /// <summary>
    /// Reads "command --option value ..." (or "--option=value"). The first argument is the command;
    /// no arguments give an empty command name.
    /// </summary>
    public static class CommandLineParser
    {
        public static CommandLineParserResult Parse(string[] args)
        {
            var commandName = args.Length > 0 ? args[0] : string.Empty;
            // Option names match case-insensitively, so --Path and --path are one option.
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            for (var i = 1; i < args.Length; i++)
            {
                var arg = args[i];
                // Every argument after the command must be an option or the value of the option
                // before it.
                if (!arg.StartsWith("--"))
                    throw new CommandLineException($"Unexpected argument '{arg}'; options are written --name value.");

                var name = arg.Substring(2);
                string value;
                // Only the first '=' splits: "--filter=a=b" gives name "filter" and value "a=b";
                // "--x=" gives an empty value.
                var equals = name.IndexOf('=');
                if (equals >= 0)
                {
                    value = name.Substring(equals + 1);
                    name = name.Substring(0, equals);
                }
                else if (i + 1 < args.Length)
                {
                    // Without '=', the next argument is taken as the value even if it starts with
                    // "--", and the loop skips it.
                    value = args[++i];
                }
                else
                {
                    throw new CommandLineException($"The option --{name} has no value.");
                }
                // A repeated option overwrites the earlier one, so the last value wins.
                options[name] = value;
            }

            return new CommandLineParserResult(commandName, options);
        }
    }
}
