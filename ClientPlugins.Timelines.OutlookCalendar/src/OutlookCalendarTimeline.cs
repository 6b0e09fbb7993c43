/*
 * Timeline type that keeps its Outlook settings, the chosen calendars and whether to group by
 * category, in the base class's named property store.
 */
using System;
using System.Collections.Generic;
using ClientPlugins.Timelines.OutlookCalendar;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            get
            {
                // When nothing is stored yet, an empty list is stored and returned, so the getter
                // never returns null.
                var outlookCalendars = GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars");
                if (outlookCalendars == null)
                    this.OutlookCalendars = outlookCalendars = new List<OutlookCalendar>();
                return outlookCalendars;
            }
            set { this.SetPropertyValue("OutlookCalendars", value);
        }    }

        public bool UseCategories
        {
            // A missing value defaults to true, and that value is also written back under the same
            // key.
            get { return GetPropertyValueOrDefault<bool?>("OutlookCalendarCats") ?? (this.UseCategories = true); }
            set { this.SetPropertyValue("OutlookCalendarCats", value); }
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
