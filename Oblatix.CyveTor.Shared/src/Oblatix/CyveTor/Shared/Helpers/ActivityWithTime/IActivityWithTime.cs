using System;

namespace Oblatix.CyveTor.Shared.Helpers.ActivityWithTime
{
    /// <summary>
    /// Something with a start and end time that can copy itself as T.
    /// </summary>
    public interface IActivityWithTime<T>
    {
        DateTimeOffset StartTime { get; set; }

        DateTimeOffset EndTime { get; set; }

        T Clone();
    }
}
