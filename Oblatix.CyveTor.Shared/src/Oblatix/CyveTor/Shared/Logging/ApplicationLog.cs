using System;
using System.Diagnostics;

namespace Oblatix.CyveTor.Shared.Logging
{
    /// <summary>
    /// The application log, written to the trace listeners.
    /// </summary>
    public static partial class ApplicationLog
    {
        public static void WriteInfo(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void WriteError(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }
    }
}
