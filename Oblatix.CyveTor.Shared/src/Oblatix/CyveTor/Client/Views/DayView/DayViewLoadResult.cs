using System.Collections.Generic;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;

namespace Oblatix.CyveTor.Client.Views.DayView
{
    /// <summary>
    /// What the day view loaded for one timeline: its activities and folders, and the timestamp to load from next.
    /// </summary>
    public class DayViewLoadResult
    {
        public DayViewLoadResult(IEnumerable<Activity> activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public IEnumerable<Activity> Activities { get; }

        public Folder[] Folders { get; }

        public object Timestamp { get; }
    }
}
