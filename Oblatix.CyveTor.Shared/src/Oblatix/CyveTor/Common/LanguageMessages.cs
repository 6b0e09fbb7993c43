namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// Texts of the user interface.
    /// </summary>
    public static class LanguageMessages
    {
        public static string AddGoogleTimelineDefaultName => Tr._("Google Calendar");
    }
}
