using System;
using Oblatix.CyveTor.Shared.Logging;

namespace Shared.Core.Tracing
{
    /// <summary>
    /// Trace scopes and messages, written through the shared Logger.
    /// </summary>
    public static class Trace
    {
        public static IDisposable BeginScope(string name, object arguments)
        {
            return Logger.CreateIndentLog(name, arguments);
        }

        public static void Verbose(string message)
        {
            Logger.Log(message);
        }
    }
}
