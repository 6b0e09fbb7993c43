namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// Topics of the web help that pages link to.
    /// </summary>
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "HelpAddExchangeTimeline";

        public const string HelpAddGoogleTimeline = "HelpAddGoogleTimeline";

        public const string HelpAddOutlookTimeline = "HelpAddOutlookTimeline";
    }
}
