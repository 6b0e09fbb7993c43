using System;
using System.Diagnostics;

namespace Oblatix.CyveTor.Shared.Logging
{
    /// <summary>
    /// Writes log entries to the trace listeners.
    /// </summary>
    public static class Logger
    {
        public static void Log(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }

        public static void Error(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }

        public static void Error(string message)
        {
            Trace.TraceError(message);
        }

        public static void Info(string format, params object[] args)
        {
            Trace.TraceInformation(format, args);
        }
    }
}
