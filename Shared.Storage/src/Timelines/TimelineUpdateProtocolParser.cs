using System;

namespace Shared.Storage.Timelines
{
    public static class TimelineUpdateProtocolParser
    {
        /// <summary>
        /// The protocol by name, ignoring case; none named means changes.
        /// </summary>
        public static TimelineUpdateProtocol Parse(string value)
        {
            return string.IsNullOrEmpty(value) ? TimelineUpdateProtocol.Changes : (TimelineUpdateProtocol) Enum.Parse(typeof(TimelineUpdateProtocol), value, true);
        }
    }
}
