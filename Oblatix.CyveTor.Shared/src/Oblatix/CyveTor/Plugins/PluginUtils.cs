using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Plugins
{
    public static class PluginUtils
    {
        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes as lower-case hex.
        /// </summary>
        public static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var result = new StringBuilder();
                foreach (var b in hash)
                    result.Append(b.ToString("x2"));
                return result.ToString();
            }
        }
    }
}
