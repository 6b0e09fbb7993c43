// Part of the stand-in for Google.Apis.Calendar.v3 (see CalendarService.cs): the data the server answers with,
// under the server's JSON names.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3.Data
{
    public class Colors
    {
        [JsonProperty("calendar")] public IDictionary<string, ColorDefinition> Calendar { get; set; }
        [JsonProperty("event")] public IDictionary<string, ColorDefinition> Event { get; set; }
    }

    public class ColorDefinition
    {
        [JsonProperty("background")] public string Background { get; set; }
        [JsonProperty("foreground")] public string Foreground { get; set; }
    }

    public class CalendarList
    {
        [JsonProperty("items")] public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("summary")] public string Summary { get; set; }
        [JsonProperty("colorId")] public string ColorId { get; set; }
        [JsonProperty("accessRole")] public string AccessRole { get; set; }
        [JsonProperty("backgroundColor")] public string BackgroundColor { get; set; }
    }

    public class Events
    {
        [JsonProperty("items")] public IList<Event> Items { get; set; }
    }

    /// <summary>
    /// Holds only a few of the fields of the library's Event class, so the server's other event
    /// fields are not kept here.
    /// </summary>
    public class Event
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("summary")] public string Summary { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("location")] public string Location { get; set; }
        [JsonProperty("start")] public EventDateTime Start { get; set; }
        [JsonProperty("end")] public EventDateTime End { get; set; }
        [JsonProperty("recurrence")] public IList<string> Recurrence { get; set; }
    }

    public class EventDateTime
    {
        [JsonProperty("dateTime")] public DateTime? DateTime { get; set; }
        [JsonProperty("date")] public string Date { get; set; }
    }
}
