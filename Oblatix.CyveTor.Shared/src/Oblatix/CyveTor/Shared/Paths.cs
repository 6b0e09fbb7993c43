using System;

namespace Oblatix.CyveTor.Shared
{
    public static class Paths
    {
        /// <summary>
        /// The folder the application's files were installed to.
        /// </summary>
        public static string ApplicationDir => AppDomain.CurrentDomain.BaseDirectory;
    }
}
