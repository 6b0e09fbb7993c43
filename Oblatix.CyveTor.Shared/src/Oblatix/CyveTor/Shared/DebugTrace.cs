using System;
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared
{
    public static class DebugTrace
    {
        /// <summary>
        /// A log scope named after the calling member.
        /// </summary>
        public static IDisposable Scope([CallerMemberName] string memberName = null)
        {
            return Logger.CreateIndentLog(memberName, null);
        }
    }
}
