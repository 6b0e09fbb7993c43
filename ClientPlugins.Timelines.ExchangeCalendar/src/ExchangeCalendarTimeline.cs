/*
 * Timeline for one Exchange calendar whose settings live in the base Timeline's property store
 * under string keys. Each property reads through GetPropertyValueOrDefault and writes through
 * SetPropertyValue, and the constructor only forwards to the base.
 */
using System;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            get { return GetPropertyValueOrDefault<int>("color"); }
            set { SetPropertyValue("color", value); }
        }

        public string Username 
        {
            get { return GetPropertyValueOrDefault<string>("username"); }
            set { SetPropertyValue("username", value); }
        }

        /// <summary>
        /// Holds the encrypted form under the key password; the wizard passes it to
        /// IPasswordEncryptor.Decrypt before showing it.
        /// </summary>
        public string EncryptedPassword
        {
            get { return GetPropertyValueOrDefault<string>("password"); }
            set { SetPropertyValue("password", value); }
        }

        public string ExchangeCalendarId
        {
            get { return GetPropertyValueOrDefault<string>("exchangecalendarid"); }
            set { SetPropertyValue("exchangecalendarid", value); }
        }

        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

    }
}
