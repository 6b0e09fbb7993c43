
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar
{
    /// <summary>
    /// Reads the text data of a Google calendar timeline.
    /// </summary>
    public static class GoogleCalendarTextDataSerializer
    {
        public static GoogleCalendarTextData Deserialize(string textData) => TextDataReader.Read<GoogleCalendarTextData>(textData);
    }

    public class GoogleCalendarTextData
    {
        public string Server { get; set; }
        public string Username { get; set; }
    }
}
