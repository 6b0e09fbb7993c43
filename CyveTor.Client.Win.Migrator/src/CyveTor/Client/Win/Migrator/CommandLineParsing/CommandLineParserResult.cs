using System;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    /// <summary>
    /// The command named on the command line and the values of its options.
    /// </summary>
    public class CommandLineParserResult
    {
        private readonly Dictionary<string, string> options;

        public CommandLineParserResult(string commandName, IDictionary<string, string> options)
        {
            CommandName = commandName;
            this.options = new Dictionary<string, string>(options, StringComparer.OrdinalIgnoreCase);
        }

        public string CommandName { get; }

        /// <summary>
        /// The value given for the option, or null when it was not given.
        /// </summary>
        public string GetOption(string name)
        {
            return options.TryGetValue(name, out var value) ? value : null;
        }
    }
}
