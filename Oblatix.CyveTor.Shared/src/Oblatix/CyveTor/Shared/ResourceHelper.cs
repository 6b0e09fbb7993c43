using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Oblatix.CyveTor.Shared
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Reads a text resource of the calling assembly. The name is the resource path below the
        /// assembly's source folder, with dots between folders (e.g. "DocumentDb.Scripts.V1_0_0_0.sql").
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetStringResource(string name)
        {
            var assembly = Assembly.GetCallingAssembly();
            var resourceName = assembly.GetManifestResourceNames().SingleOrDefault(n => n == name || n.EndsWith("." + name, StringComparison.Ordinal));
            if (resourceName == null)
                throw new InvalidOperationException($"Resource '{name}' not found in {assembly.GetName().Name}.");

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
