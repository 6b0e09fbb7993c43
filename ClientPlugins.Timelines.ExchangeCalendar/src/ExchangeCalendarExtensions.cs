using System.IO;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarExtensions
    {
        /// <summary>
        /// The bytes of the plug-in's icon, shown as the image of the Exchange group.
        /// </summary>
        public static byte[] GetImageBytes(this Group group)
        {
            using (var icon = typeof(ExchangeCalendarExtensions).Assembly.GetManifestResourceStream("ExchangeCalendarTimelines.ico"))
            using (var bytes = new MemoryStream())
            {
                icon.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        /// <summary>
        /// Keeps the Exchange account the activity was read with.
        /// </summary>
        public static void SetExchangeUsernameData(this Activity activity, string username)
        {
            activity.SetAdditionalData("ExchangeUsername", username);
        }
    }
}
