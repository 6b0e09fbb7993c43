/*
 * Turns calendar groups fetched by GoogleCalendarService into timeline activities for a requested
 * time window. GetEvents blocks on the asynchronous fetch and creates one timeline group per
 * calendar through the supplied factory. It keeps events that are all-day or overlap the window,
 * and clips each kept event's times to the window.
 */
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using System;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService googleCalendarService;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService)
        {
            this.googleCalendarService = googleCalendarService;
        }

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            return googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).GetAwaiter().GetResult()
                .SelectMany(group =>
                {
                    var timelineGroup = createGroup();
                    timelineGroup.SetLabel($"{group.Title} ({group.Id})");

                    // && binds tighter than ||, so all-day events pass even outside [from, to],
                    // while timed events need StartTime <= to and EndTime >= from.
                    return group.CalendarEvents
                        .Where(e => e.IsAllDay || e.StartTime <= to &&
                                e.EndTime >= from)
                        .Select(e =>
                        {
                            var activity = createActivity();
                            activity.SetTitle(e.Summary);
                            // A non-empty location is appended on a new line after the
                            // description.
                            activity.SetDescription($"{e.Description}{(string.IsNullOrEmpty(e.Location) ? "" : $"{Environment.NewLine}Location: {e.Location}")}");
                            activity.SetGroup(timelineGroup);
                            // Clipping example: an event from 08:00 to 12:00, with from at 09:00
                            // and to at 11:00, becomes 09:00 to 11:00.
                            activity.SetStartTime(e.StartTime < from ? from : e.StartTime);
                            activity.SetEndTime(e.EndTime > to ? to : e.EndTime);

                            return activity;
                        });
                })
                .ToArray();
        }
    }
}
