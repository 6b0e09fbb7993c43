
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto
{
    public class ExchangeConversationHistoryCallsTextData
    {
        /// <summary>
        /// Reuses the calendar's time-zone type, and a new instance starts with an empty one.
        /// </summary>
        public ExchangeCalendar.Dto.TimeZoneInfoData TimeZoneInfo { get; set; } = new ExchangeCalendar.Dto.TimeZoneInfoData();
        public string ConversationText { get; set; }
    }
}
