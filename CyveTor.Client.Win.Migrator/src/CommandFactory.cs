using System;
using CyveTor.Shared.Logging;

/// <summary>
/// Opens a named command scope; leaving the scope (Dispose) ends the command.
/// </summary>
internal static class CommandFactory
{
    public static IDisposable Create(string name, object arguments)
    {
        return new ScopeLog(nameof(CommandFactory)).Enter(arguments == null ? name : name + " " + arguments);
    }
}
