using System;
using System.Diagnostics;

namespace Oblatix.CyveTor.Shared.Profiling
{
    /// <summary>
    /// Times a named task; the time is written to the trace listeners when the returned scope is
    /// disposed.
    /// </summary>
    public static class Profiler
    {
        public static IDisposable Task(string name)
        {
            return new Scope(name);
        }

        /// <summary>
        /// Times a task that starts a flow of its own (e.g. a background job), timed the same way.
        /// </summary>
        public static IDisposable NewTask(string name)
        {
            return new Scope(name);
        }

        private sealed class Scope : IDisposable
        {
            private readonly string _name;
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public Scope(string name)
            {
                _name = name;
            }

            public void Dispose()
            {
                Trace.WriteLine($"{_name}: {_stopwatch.ElapsedMilliseconds} ms", "Profiler");
            }
        }
    }
}
