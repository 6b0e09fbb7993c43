// The client's service reference to the Office 365 calendar web service, in the form the service reference tool
// writes it: the contract, its client and the types of the one operation the client calls.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Oblatix.CyveTor.Client.Exchange365WebService
{
    /// <summary>
    /// XmlSerializerFormat makes WCF use XmlSerializer, so the Xml attributes below shape the
    /// messages.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.microsoft.com/exchange/services/2006/messages", ConfigurationName = "Exchange365WebService.ExchangeServicePortType")]
    [XmlSerializerFormat]
    public interface ExchangeServicePortType
    {
        /// <summary>
        /// ReplyAction "*" accepts a reply with any action.
        /// </summary>
        [OperationContract(Action = "http://schemas.microsoft.com/exchange/services/2006/messages/FindCalendarItems", ReplyAction = "*")]
        [XmlSerializerFormat]
        CalendarItemType[] FindCalendarItems(CalendarViewType calendarView);
    }

    public partial class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public CalendarItemType[] FindCalendarItems(CalendarViewType calendarView)
        {
            // A blocking call over the channel that ClientBase opens for the binding and address.
            return Channel.FindCalendarItems(calendarView);
        }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/exchange/services/2006/types")]
    public partial class CalendarViewType
    {
        /// <summary>
        /// The date bounds and the entry limit are written as XML attributes.
        /// </summary>
        [XmlAttribute]
        public DateTime StartDate { get; set; }

        [XmlAttribute]
        public DateTime EndDate { get; set; }

        [XmlAttribute]
        public int MaxEntriesReturned { get; set; }

        /// <summary>
        /// XmlSerializer writes MaxEntriesReturned only when this is true, so it must be set with
        /// the limit.
        /// </summary>
        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/exchange/services/2006/types")]
    public partial class CalendarItemType
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Location { get; set; }

        public string Description { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool IsAllDayEvent { get; set; }
    }
}
