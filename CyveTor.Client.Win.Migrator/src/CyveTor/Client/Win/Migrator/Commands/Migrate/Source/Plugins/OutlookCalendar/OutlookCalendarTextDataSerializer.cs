
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar
{
    /// <summary>
    /// Reads the text data of an Outlook calendar timeline.
    /// </summary>
    public static class OutlookCalendarTextDataSerializer
    {
        public static OutlookCalendarTextData Deserialize(string textData) => TextDataReader.Read<OutlookCalendarTextData>(textData);
    }

    public class OutlookCalendarTextData
    {
        public string AccountName { get; set; }
        public string StoragePath { get; set; }
    }
}
