using System;
using System.Diagnostics;

namespace Oblatix.CyveTor.Shared.Logging
{
    /// <summary>
    /// Writes log entries to the trace listeners.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Same as Error: written at error level, so it passes every level filter.
        /// </summary>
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

        /// <summary>
        /// Information level, dropped while the logging level is Warning or Error.
        /// </summary>
        public static void Log(string message)
        {
            Trace.TraceInformation(message);
        }

        /// <summary>
        /// Logs the name and indents the entries written until the returned scope is disposed.
        /// </summary>
        public static IDisposable CreateIndentLog(string name, object arguments)
        {
            // Arguments are appended through their ToString.
            Trace.TraceInformation(arguments == null ? name : name + " " + arguments);
            Trace.Indent();
            return new IndentLog();
        }

        public static void Info(string format, params object[] args)
        {
            Trace.TraceInformation(format, args);
        }

        private sealed class IndentLog : IDisposable
        {
            private bool disposed;

            /// <summary>
            /// A second Dispose does nothing, so one scope never unindents twice.
            /// </summary>
            public void Dispose()
            {
                if (disposed)
                    return;
                disposed = true;
                Trace.Unindent();
            }
        }
    }
}
