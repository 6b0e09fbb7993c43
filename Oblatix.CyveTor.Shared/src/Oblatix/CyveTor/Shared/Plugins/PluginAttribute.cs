using System;

namespace Oblatix.CyveTor.Shared.Plugins
{
    /// <summary>
    /// Marks the class of a plug-in assembly that the host creates when it loads the assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}
