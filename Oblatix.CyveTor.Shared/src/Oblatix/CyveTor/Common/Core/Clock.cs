using System;

namespace Oblatix.CyveTor.Common.Core
{
    public static class Clock
    {
        /// <summary>
        /// The local time with its offset, read in one place.
        /// </summary>
        public static DateTimeOffset Now()
        {
            return DateTimeOffset.Now;
        }
    }
}
