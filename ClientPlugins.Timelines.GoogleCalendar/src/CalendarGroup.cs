/*
 * Holds one calendar's id, title, colour and the events fetched from it.
 */
namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarGroup
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public int Color { get; set; }

        public CalendarEvent[] CalendarEvents { get; set; }
    }
}
