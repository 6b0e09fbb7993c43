using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autofac;
using Oblatix.CyveTor.Shared.DeviceInformation;
using Shared.Storage;
using Shared.Storage.Reporting;
using Shared.Storage.TimelineEntities;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Xunit;
using static CyveTor.Tests.Reporting.ReportingHost;

namespace CyveTor.Tests.Reporting
{
    public class TimelineEntityTests
    {
        private static readonly CancellationToken None = CancellationToken.None;

        /// <summary>
        /// The change id may be null when the change is only used to look up duplicate keys.
        /// </summary>
        private static Change GroupChange(RandomSequence changeId, int entityId, string key) =>
            new Change(changeId, ChangeType.Create, EntityTypes.Group, entityId, null, DateTimeOffset.UtcNow,
                new ChangeValues(new Dictionary<string, object> { { "Key", key } }), null);

        [Fact]
        public void AnUpdateWaitsForTheReportThenAddsChangesAndDuplicateKeysAreFound()
        {
            // Adds the timeline entity services and a device reader on top of the host's
            // registrations.
            using (var host = new ReportingHost(register: b =>
                   {
                       b.RegisterModule<TimelineEntitiesModule>();
                       b.RegisterType<DeviceInfoReader>().As<IDeviceInfoReader>();
                   }))
            {
                var service = host.Container.Resolve<TimelineEntityService>();
                var first = GroupChange(RandomSequence.Create(), 1, "Word");
                // The timeline starts with a single change, which creates group 1 with key "Word".
                var timeline = host.Container.Resolve<ITimelineService>().AddChangesAsync(
                    new Timeline("t-p1", "p1", "Documents", ChangeLogSchemas.Document, null), new[] { first }, null, null, false, None).Result;

                var group = Group(1, "Word");
                // Both the group and the report position are set at the timeline's only change, so
                // the report is level with the timeline.
                group.CurrentChangeId = first.ChangeId;
                var reportUpdate = NewReport("p1", new[] { group });
                reportUpdate.ReportUpdate.SubscriptionPosition = first.ChangeId;
                var report = host.Reports.UpdateReportAsync(reportUpdate, None).Result;

                // The callback draws the next change id and entity id. It gets entity 2 and change
                // first.Next(), which follow the only existing change and entity.
                var result = service.UpdateAsync(timeline, (nextChangeId, nextEntityId, ct) =>
                    System.Threading.Tasks.Task.FromResult(new[] { GroupChange(nextChangeId(), nextEntityId(), "Excel") }), None).Result;
                Assert.Equal(2, result.Item1.EntityId);
                Assert.Equal(first.ChangeId.Next().Sequence, result.Item1.GetLastChangeId().Sequence);

                // A different entity (3) with the key "Word" clashes with entity 1. Entity 1 with
                // its own key does not clash.
                Assert.Equal(1, service.GetDuplicateKeyEntityIdAsync(result.Item1, GroupChange(null, 3, "Word"), None).Result);
                Assert.Null(service.GetDuplicateKeyEntityIdAsync(result.Item1, GroupChange(null, 1, "Word"), None).Result);

                // The report is one change behind: the update waits until the report is saved at it.
                var waiting = service.UpdateAsync(result.Item1, (nextChangeId, ct) => System.Threading.Tasks.Task.FromResult(new Change[0]), None);
                // The update gets time to run. It must still be pending, because the report stands
                // at the first change, not the last.
                Thread.Sleep(200);
                Assert.False(waiting.IsCompleted);
                var catchUp = NewReport("p1", new ReportGroup[0]);
                catchUp.ReportUpdate.SubscriptionPosition = result.Item1.GetLastChangeId();
                // The catch-up saves over the existing report, so it carries that report's
                // timestamp.
                catchUp.ReportUpdate.Timestamp = report.Timestamp;
                host.Reports.UpdateReportAsync(catchUp, None).Wait();
                // An update with no changes returns the same timeline object.
                Assert.Same(result.Item1, waiting.Result.Item1);
            }
        }
    }
}
