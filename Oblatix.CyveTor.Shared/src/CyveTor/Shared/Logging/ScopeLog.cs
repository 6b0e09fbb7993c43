using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace CyveTor.Shared.Logging
{
    /// <summary>
    /// A named log whose scopes (Enter, AddToNdc) write their entry and exit to the trace listeners.
    /// </summary>
    public sealed class ScopeLog
    {
        private readonly string name;

        public ScopeLog(string name)
        {
            this.name = name;
        }

        public IDisposable Enter([CallerMemberName] string text = null) => new Scope(name + ": " + text);

        public IDisposable AddToNdc(string text) => new Scope(name + ": " + text);

        private sealed class Scope : IDisposable
        {
            private readonly string text;

            public Scope(string text)
            {
                this.text = text;
                Trace.WriteLine("Enter " + text);
            }

            public void Dispose() => Trace.WriteLine("Leave " + text);
        }
    }
}
