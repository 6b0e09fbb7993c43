using System;

namespace Oblatix.CyveTor.Shared.ConsoleWriting
{
    public static class ConsoleWriter
    {
        /// <summary>
        /// Writes the message as one line to standard output.
        /// </summary>
        public static void Info(string message)
        {
            Console.WriteLine(message);
        }
    }
}
