// Stands in for the Google Calendar API v3 client library (Google.Apis.Calendar.v3, not served), with only the
// members the Google calendar plug-in calls. Instead of the calendar server it reads a local replacement: the JSON
// file named by the environment variable GOOGLE_CALENDAR_SERVER, shaped like the server's answers:
//   { "colors": { "calendar": { "1": { "background": "#ac725e" } }, "event": { ... } },
//     "calendarList": { "items": [ { "id": "work", "summary": "Work", "colorId": "1", ... } ] },
//     "events": { "work": { "items": [ { "id": "e1", "summary": "...", "start": { "dateTime": "..." }, ... } ] } } }
// Events.List filters and expands the events the way the server does (time range, deleted events, recurrences).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        internal class ServerData
        {
            [JsonProperty("colors")] public Colors Colors { get; set; }
            [JsonProperty("calendarList")] public CalendarList CalendarList { get; set; }
            [JsonProperty("events")] public Dictionary<string, Events> Events { get; set; }
        }

        public CalendarService(BaseClientService.Initializer initializer)
        {
            if (initializer.HttpClientInitializer == null)
                throw new InvalidOperationException("The calendar server needs signed-in credentials.");
            var path = Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_SERVER");
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException("GOOGLE_CALENDAR_SERVER names no calendar server replacement.");
            // As the client library does, every dateTime arrives as local time, whatever its offset or "Z".
            var data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path),
                new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Local });
            Colors = new ColorsResource(data.Colors);
            CalendarList = new CalendarListResource(data.CalendarList);
            Events = new EventsResource(data.Events ?? new Dictionary<string, Events>());
        }

        public ColorsResource Colors { get; }

        public CalendarListResource CalendarList { get; }

        public EventsResource Events { get; }
    }

    public class ColorsResource
    {
        private readonly Colors colors;

        internal ColorsResource(Colors colors)
        {
            this.colors = colors;
        }

        public GetRequest Get() => new GetRequest(colors);

        public class GetRequest
        {
            private readonly Colors colors;

            internal GetRequest(Colors colors)
            {
                this.colors = colors;
            }

            public Task<Colors> ExecuteAsync() => Task.FromResult(colors);
        }
    }

    public class CalendarListResource
    {
        private readonly CalendarList calendarList;

        internal CalendarListResource(CalendarList calendarList)
        {
            this.calendarList = calendarList;
        }

        public ListRequest List() => new ListRequest(calendarList);

        public class ListRequest
        {
            private readonly CalendarList calendarList;

            internal ListRequest(CalendarList calendarList)
            {
                this.calendarList = calendarList;
            }

            public Task<CalendarList> ExecuteAsync() => Task.FromResult(calendarList);
        }
    }
}
