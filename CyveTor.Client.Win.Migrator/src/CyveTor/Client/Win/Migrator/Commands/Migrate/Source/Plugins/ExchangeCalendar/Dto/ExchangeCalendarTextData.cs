
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto
{
    public class ExchangeCalendarTextData
    {
        /// <summary>
        /// A new instance starts with both parts non-null, so reading their members needs no null
        /// check until a null is assigned.
        /// </summary>
        public TimeZoneInfoData TimeZoneInfo { get; set; } = new TimeZoneInfoData();
        public ExchangeCalendarSettings Settings { get; set; } = new ExchangeCalendarSettings();
    }

    public class TimeZoneInfoData
    {
        public string TimeZoneId { get; set; }
    }

    public class ExchangeCalendarSettings
    {
        public string Server { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
    }
}
