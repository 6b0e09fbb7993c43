using System;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class SharedDateTimeHelper
    {
        /// <summary>
        /// The local time with the offset that the local and UTC times of one instant give.
        /// </summary>
        public static DateTimeOffset CreateDateTimeOffset(DateTime localTime, DateTime utcTime)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified), localTime - utcTime);
        }
    }
}
