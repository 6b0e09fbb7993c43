using System;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel
    {
        /// <summary>
        /// Reads the next 24 hours of meetings with the account entered; when that works, the timeline gets the
        /// entered values (the password encrypted) and goes into the wizard's state, new or changed. A failure is
        /// kept in Error and the timeline is left as it was.
        /// </summary>
        private bool TestConnection()
        {
            try
            {
                var timeline = State.Timeline == null
                    ? (ExchangeCalendarTimeline)timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, Title)
                    : (ExchangeCalendarTimeline)State.Timeline;
                var encryptedPassword = passwordEncryptor.Encrypt(Password);

                ExchangeCalendarImporter.GetEvents(
                    Username,
                    encryptedPassword,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    DateTime.Now,
                    DateTime.Now.AddDays(1),
                    passwordEncryptor.Decrypt);

                timeline.DisplayName = Title;
                timeline.Username = Username;
                timeline.EncryptedPassword = encryptedPassword;
                int updateIntervalMinutes;
                if (int.TryParse(UpdateInterval, out updateIntervalMinutes))
                {
                    timeline.UpdateInterval = TimeSpan.FromMinutes(updateIntervalMinutes);
                }
                Error = null;

                if (State.Timeline == null)
                {
                    State.NewTimelines.Add(timeline);
                }
                else
                {
                    State.ChangedTimelines.Add(timeline);
                }
                return true;
            }
            catch (Exception exception)
            {
                Error = exception;
                return false;
            }
        }

        /// <summary>
        /// The string table. Its texts are not in the sources: each id stands for a value made from the
        /// id alone, the same id always the same value.
        /// </summary>
        private static string _U(string id)
        {
            return id;
        }
    }
}
