using System;

namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    /// <summary>
    /// Thrown by CommandLineParser for malformed arguments; its message is meant to be shown to the
    /// user.
    /// </summary>
    public class CommandLineException : Exception
    {
        public CommandLineException(string message) : base(message)
        {
        }
    }
}
