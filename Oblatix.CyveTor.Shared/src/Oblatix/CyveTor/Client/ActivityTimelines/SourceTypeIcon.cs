using System.Reflection;

namespace Oblatix.CyveTor.Client.ActivityTimelines
{
    /// <summary>
    /// An icon kept as a resource of a plug-in assembly.
    /// </summary>
    public class SourceTypeIcon
    {
        public SourceTypeIcon(string resourceName, Assembly assembly)
        {
            ResourceName = resourceName;
            Assembly = assembly;
        }

        public string ResourceName { get; }

        public Assembly Assembly { get; }
    }
}
