// Part of the stand-in for Google.Apis.Calendar.v3 (see CalendarService.cs): the events of a calendar, listed as
// the server lists them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;

namespace Google.Apis.Calendar.v3
{
    public class EventsResource
    {
        private readonly Dictionary<string, Events> eventsByCalendar;

        internal EventsResource(Dictionary<string, Events> eventsByCalendar)
        {
            this.eventsByCalendar = eventsByCalendar;
        }

        public ListRequest List(string calendarId) => new ListRequest(eventsByCalendar, calendarId);

        public class ListRequest
        {
            private readonly Dictionary<string, Events> eventsByCalendar;
            private readonly string calendarId;

            internal ListRequest(Dictionary<string, Events> eventsByCalendar, string calendarId)
            {
                this.eventsByCalendar = eventsByCalendar;
                this.calendarId = calendarId;
            }

            /// <summary>Lower bound (exclusive) for an event's end.</summary>
            public DateTime? TimeMin { get; set; }

            /// <summary>Upper bound (exclusive) for an event's start.</summary>
            public DateTime? TimeMax { get; set; }

            public bool? ShowDeleted { get; set; }

            /// <summary>Lists each occurrence of a recurring event instead of the recurring event itself.</summary>
            public bool? SingleEvents { get; set; }

            public Task<Events> ExecuteAsync()
            {
                Events events;
                if (!eventsByCalendar.TryGetValue(calendarId, out events))
                    throw new KeyNotFoundException("Not Found: calendar " + calendarId);
                var items = new List<Event>();
                foreach (var e in events.Items ?? new List<Event>())
                {
                    if (e.Status == "cancelled" && ShowDeleted != true)
                        continue;
                    var occurrences = Occurrences(e).Where(InRange).ToList();
                    if (SingleEvents == true)
                        items.AddRange(occurrences);
                    else if (occurrences.Any())
                        items.Add(e);
                }
                // One page with no NextPageToken; the API pages its results, 250 per page by
                // default.
                return Task.FromResult(new Events { Items = items });
            }

            private bool InRange(Event e)
            {
                return (TimeMin == null || End(e) > TimeMin.Value) && (TimeMax == null || Start(e) < TimeMax.Value);
            }

            private static DateTime Start(Event e) => e.Start.DateTime ?? DateTime.ParseExact(e.Start.Date, "yyyy-MM-dd", null);

            private static DateTime End(Event e) => e.End.DateTime ?? DateTime.ParseExact(e.End.Date, "yyyy-MM-dd", null);

            /// <summary>
            /// The event itself, or for a recurring one ("RRULE:FREQ=DAILY|WEEKLY[;INTERVAL=n][;COUNT=n][;UNTIL=date]")
            /// each occurrence up to TimeMax, with the id "eventId_yyyyMMddTHHmmss".
            /// </summary>
            private IEnumerable<Event> Occurrences(Event e)
            {
                var rule = e.Recurrence?.FirstOrDefault(r => r.StartsWith("RRULE:", StringComparison.Ordinal));
                if (rule == null || e.Start == null)
                {
                    yield return e;
                    yield break;
                }
                var parts = rule.Substring(6).Split(';').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
                // Every FREQ but WEEKLY steps daily here; the API also expands MONTHLY and YEARLY
                // rules.
                var step = TimeSpan.FromDays((parts["FREQ"] == "WEEKLY" ? 7 : 1) * (parts.ContainsKey("INTERVAL") ? int.Parse(parts["INTERVAL"]) : 1));
                var count = parts.ContainsKey("COUNT") ? int.Parse(parts["COUNT"]) : int.MaxValue;
                var until = parts.ContainsKey("UNTIL")
                    ? DateTime.ParseExact(parts["UNTIL"].Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture).AddDays(1)
                    : DateTime.MaxValue;
                var start = Start(e);
                var length = End(e) - start;
                for (var i = 0; i < count && start < until && (TimeMax == null || start < TimeMax.Value); i++, start += step)
                {
                    yield return new Event
                    {
                        Id = e.Id + "_" + start.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture),
                        Summary = e.Summary,
                        Description = e.Description,
                        Location = e.Location,
                        Status = e.Status,
                        Start = At(e.Start, start),
                        End = At(e.End, start + length),
                    };
                }
            }

            private static EventDateTime At(EventDateTime like, DateTime time)
            {
                return like.DateTime != null
                    ? new EventDateTime { DateTime = time }
                    : new EventDateTime { Date = time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) };
            }
        }
    }
}
