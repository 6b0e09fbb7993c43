/*
 * Turns Exchange calendar items into timeline activities for a time window. The first GetEvents
 * decrypts the password, asks ExchangeCalendarService for the window's items and hands them to the
 * second overload. That overload builds one shared root group and one activity per kept item, with
 * item times clipped to the window.
 */
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Client.Exchange365WebService;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        public static Activity[] GetEvents(
            string username,
            string encryptedPassword,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to,
            Func<string, string> decryptPassword)
        {
            var exchangePassword = decryptPassword(encryptedPassword);

            var calendarItems = ExchangeCalendarService.GetCalendarItems(username, exchangePassword, from, to);

            return GetEvents(calendarItems, username, getNewGroup, getNewActivity, from, to);
        }

        /// <summary>
        /// Turns the calendar items the service returned for from..to into activities, as described above.
        /// </summary>
        public static Activity[] GetEvents(
            IEnumerable<CalendarItemType> calendarItems,
            string username,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to)
        {
            // The root group is created even when no items come back, and every activity gets this
            // same instance.
            var rootGroup = getNewGroup();
            rootGroup.SetLabel("Microsoft Exchange");
            rootGroup.SetImage(rootGroup.GetImageBytes());
            rootGroup.SetColor(ColorHelper.FromRgb(0, 149, 88));
            rootGroup.SetSourceId("Microsoft Exchange");

            var activities = new List<Activity>();

            foreach (var calendarItem in calendarItems)
            {
                // An all-day item is dropped when its local start falls before midnight of from's
                // day. For example, with from on day D, an item starting on day D-1 is skipped, so
                // an item spanning several days shows only in the window holding its first day.
                if (calendarItem.IsAllDayEvent && from.Date > calendarItem.Start.ToLocalTime()) continue;

                var activity = getNewActivity();

                activity.SetSourceId(calendarItem.Id);

                activity.SetExchangeUsernameData(username);
                activity.SetGroup(rootGroup);
                
                // Title text is "Title [Location] (Description)"; for example "Standup [Room 4]
                // (Daily sync)". The bracket and parenthesis parts are omitted when empty.
                activity.SetTitle(string.Format("{0}{1}{2}", calendarItem.Title, !string.IsNullOrEmpty(calendarItem.Location) ? " [" + calendarItem.Location + "]" : "", calendarItem.Description != null && calendarItem.Description.Length > 0 ? string.Format(" ({0})", calendarItem.Description) : ""));

                if (!calendarItem.IsAllDayEvent)
                {
                    // Timed items are clipped to the window. For example, an item from 23:00 to
                    // 01:00, read with from at the following midnight, starts at that midnight and
                    // keeps its 01:00 end.
                    activity.SetStartTime(from >= calendarItem.Start.ToLocalTime() ? from : calendarItem.Start.ToLocalTime());
                    activity.SetEndTime(to <= calendarItem.End.ToLocalTime() ? to : calendarItem.End.ToLocalTime());
                }
                else
                {
                    // All-day items take the whole window regardless of their own end, and are
                    // marked not locatable.
                    activity.SetStartTime(from);
                    activity.SetEndTime(to);
                    activity.SetLocatable(false);
                }

                activities.Add(activity);
            }

            return activities.ToArray();
        }
    }
}
