using System;

namespace Shared.Storage.Reporting
{
    /// <summary>
    /// A report of one timeline: how far it has read the timeline's changes (SubscriptionPosition)
    /// and the version of the report itself (Timestamp, null before the first save).
    /// </summary>
    public class Report
    {
        public string SubscriptionKey { get; }

        public string ReportName { get; }

        public string TimelineKey { get; }

        public string TimelinePublishKey { get; }

        public RandomSequence SubscriptionPosition { get; }

        public DateTime UpdatedUtcTime { get; }

        public RandomSequence Timestamp { get; }

        public Report(string subscriptionKey, string reportName, string timelineKey, string timelinePublishKey,
            RandomSequence subscriptionPosition, DateTime updatedUtcTime, RandomSequence timestamp)
        {
            SubscriptionKey = subscriptionKey;
            ReportName = reportName;
            TimelineKey = timelineKey;
            TimelinePublishKey = timelinePublishKey;
            SubscriptionPosition = subscriptionPosition;
            UpdatedUtcTime = updatedUtcTime;
            Timestamp = timestamp;
        }
    }
}
