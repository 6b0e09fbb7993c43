/*
 * Holds the type-name strings; the plugin keys every registration with TimelineTypeName.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarLoaderPluginConstants
    {
        public const string SourceTypeName = "CyveTor/ExchangeCalendar";
        public const string TimelineTypeName = "CyveTor/ExchangeCalendar";
    }
}
