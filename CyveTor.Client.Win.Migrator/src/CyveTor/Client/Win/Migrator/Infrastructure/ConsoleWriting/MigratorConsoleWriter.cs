/*
 * Writes status entries to standard output, one line each: the entry's runtime type name, a colon,
 * then the entry as JSON. An entry is an error or info message or a progress number. A shared lock
 * keeps lines from concurrent callers whole.
 */
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public class ConsoleEntry
    {
        /// <summary>
        /// Being private, only the nested classes can derive from ConsoleEntry, so every entry is
        /// Error, Info or Progress.
        /// </summary>
        private ConsoleEntry() { }

        public class Error : ConsoleEntry
        {
            public string Message { get; }

            public Error(string message)
            {
                this.Message = message;
            }
        }

        public class Info : ConsoleEntry
        {
            public string Message { get; }

            public Info(string message)
            {
                this.Message = message;
            }
        }

        public class Progress : ConsoleEntry
        {
            public int Value { get; }

            public Progress(int value)
            {
                this.Value = value;
            }
        }
    }

    public static class MigratorConsoleWriter
    {
        private static readonly object mutex = new object();

        public static void Write(ConsoleEntry entry)
        {
            lock (mutex)
            {
                // For example, new Progress(42) prints Progress:{"Value":42}.
                System.Console.WriteLine(
                    string.Concat(entry.GetType().Name, ":", JsonConvert.SerializeObject(entry, new JsonSerializerSettings())));
            }
        }
    }
}
