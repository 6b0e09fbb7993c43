using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Timesheets
{
    /// <summary>
    /// Saved timesheet reports, as "Timesheet" documents of the document database.
    /// </summary>
    public class TimesheetDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public TimesheetDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            _documentDatabase.Configure(DocumentConfiguration.Create<Timesheet>()
                .SetDocumentType("Timesheet")
                .SetId(t => t.TimesheetId, true)
                .SetComputedTimestamp(t => t.Timestamp, t => RandomSequence.Parse(t).Next().Format())
                .DoNotSerialize(t => t.Timestamp)
                .SetUpdateDocumentMetadata((t, m) =>
                {
                    // The metadata id must be the text of an int, or int.Parse throws.
                    t.TimesheetId = int.Parse(m.Id);
                    t.Timestamp = m.Timestamp;
                    return t;
                }));
        }

        /// <summary>
        /// A timesheet without an id is created, one with an id updated.
        /// </summary>
        public Task<Timesheet> SaveTimesheetAsync(Timesheet timesheet, CancellationToken cancellationToken)
        {
            // Any id other than 0, even a negative one, is sent as an update.
            return timesheet.TimesheetId == 0
                ? _documentDatabase.CreateAsync(timesheet, cancellationToken)
                : _documentDatabase.UpdateAsync(timesheet, cancellationToken);
        }
    }
}
