using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using Oblatix.CyveTor.Client.Exchange365WebService;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarService
    {
        /// <summary>
        /// Creates a new client per call, closed (or aborted on failure) before returning, and returns
        /// at most 1000 calendar items between from and to.
        /// </summary>
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            // The setting Exchange365WebServiceUrl points the client at another server, e.g. a local replacement.
            var remoteAddress = new Uri(ConfigurationManager.AppSettings["Exchange365WebServiceUrl"] ?? "https://outlook.office365.com/EWS/Services.wsdl");
            var basicBinding = new BasicHttpBinding();
            // Transport security sends the request over HTTPS, and Basic credentials are taken
            // from ClientCredentials.UserName.
            basicBinding.Security.Mode = BasicHttpSecurityMode.Transport;
            basicBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

            var remoteEndpoint = new EndpointAddress(remoteAddress);

            var exchangeService = new ExchangeServicePortTypeClient(basicBinding, remoteEndpoint);
            exchangeService.ClientCredentials.UserName.UserName = username;
            exchangeService.ClientCredentials.UserName.Password = password;

            var calendarViewType = new CalendarViewType();
            calendarViewType.StartDate = from;
            calendarViewType.EndDate = to;
            calendarViewType.MaxEntriesReturned = 1000;
            // Without the Specified flag the serializer omits MaxEntriesReturned and the limit is
            // not sent.
            calendarViewType.MaxEntriesReturnedSpecified = true;
            try
            {
                var calendarItems = exchangeService.FindCalendarItems(calendarViewType);
                exchangeService.Close();
                return calendarItems;
            }
            catch
            {
                exchangeService.Abort();
                throw;
            }
        }

    }
}
