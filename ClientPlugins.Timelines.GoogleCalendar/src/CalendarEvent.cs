/*
 * Converts a Google Calendar API event into a flat record with plain start and end times. An event
 * is marked all-day when both its start and end exist but neither carries a time of day, only a
 * date.
 */
using System;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarEvent
    {
        public string Id { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public string Location { get; set; }

	    public bool IsAllDay { get; set; }
	    public static CalendarEvent FromGoogleEvent(Event googleEvent)
	    {
		    var ev = new CalendarEvent
		    {
			    Id = googleEvent.Id,
			    Summary = googleEvent.Summary,
			    Description = googleEvent.Description,
			    Location = googleEvent.Location,
			    IsAllDay = googleEvent.Start != null && googleEvent.End != null &&
			               googleEvent.Start.DateTime == null && googleEvent.End.DateTime == null
		    };

		    // When no time of day is given, the date string is parsed as yyyy-MM-dd, giving
		    // midnight of that day. A missing Start or End reaches ParseExact as null, which
		    // throws.
		    if (googleEvent.Start?.DateTime == null)
			    ev.StartTime = DateTime.ParseExact(googleEvent.Start?.Date, "yyyy-MM-dd", null);
		    else
			    ev.StartTime = googleEvent.Start.DateTime.Value;

		    if (googleEvent.End?.DateTime == null)
			    ev.EndTime = DateTime.ParseExact(googleEvent.End?.Date, "yyyy-MM-dd", null);
		    else
			    ev.EndTime = googleEvent.End.DateTime.Value;

		    return ev;
	    }
	}
}
