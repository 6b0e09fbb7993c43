using System.IO;

namespace Oblatix.CyveTor.Shared
{
    public static class PathGenerator
    {
        /// <summary>
        /// Returns path + suffix, or path + ".n" + suffix with the lowest n from 1 that names no
        /// existing file or folder.
        /// </summary>
        public static string GetNextFreeFilePath(string path, string suffix)
        {
            var result = path + suffix;
            for (var i = 1; File.Exists(result) || Directory.Exists(result); i++)
                result = $"{path}.{i}{suffix}";

            return result;
        }
    }
}
