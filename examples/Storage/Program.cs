/*
 * Wires the SQLite storage into an Autofac container whose only setting is the data folder, then
 * takes one note through create, read and backup. Databases are updated before any document call,
 * and the Note configuration is registered before the note is created.
 */
using System;
using System.IO;
using System.Threading;
using Autofac;
using Oblatix.CyveTor.Shared.AppSettings;
using Shared.Storage;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite.DocumentDb;

namespace StorageExample
{
    /// <summary>
    /// Creates the core database (CyveTorCore.db) in a data folder through the SQLite providers,
    /// stores a note as a document, reads it back and backs the database up.
    /// Usage: StorageExample.exe dataFolder "note text"
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: StorageExample.exe dataFolder \"note text\"");
                return 2;
            }

            var builder = new ContainerBuilder();
            var settings = new GlobalAppSettings();
            settings.SetDefaultSource(new MemorySettingsSource(new Oblatix.CyveTor.Shared.DynamicSettings().With(nameof(settings.TimelineDataPath), args[0])));
            builder.RegisterInstance<IGlobalAppSettingsSnapshot>(settings);
            // Registers the services of the assembly that holds the SQLite document provider,
            // passing "SQLite" with it.
            DatabaseServiceProviderAttribute.RegisterServices(builder, typeof(SqliteDocumentDatabaseServiceProvider).Assembly, "SQLite");

            using (var container = builder.Build())
            {
                container.Resolve<DatabaseUpdater>().UpdateDatabases();

                var documents = container.Resolve<DocumentDatabase>();
                // Each store gets its next timestamp by parsing the current one and advancing it;
                // DoNotSerialize keeps the field out of the stored body, because the metadata
                // callback fills it instead.
                documents.Configure(DocumentConfiguration.Create<Note>()
                    .SetDocumentType("Note")
                    .SetId(n => n.NoteId, true)
                    .SetComputedTimestamp(n => n.Timestamp, t => RandomSequence.Parse(t).Next().Format())
                    .DoNotSerialize(n => n.Timestamp)
                    .SetUpdateDocumentMetadata((n, m) =>
                    {
                        // The metadata id arrives as a string; int.Parse throws FormatException if
                        // it is not numeric.
                        n.NoteId = int.Parse(m.Id);
                        n.Timestamp = m.Timestamp;
                        return n;
                    }));

                // The created note comes back with NoteId filled in by the metadata callback,
                // which lets the query below find it by id.
                var created = documents.CreateAsync(new Note { Text = args[1] }, CancellationToken.None).Result;
                foreach (var note in documents.GetAsync<Note>(DocumentQuery.All.WithIds(created.NoteId.ToString()), CancellationToken.None).Result)
                    Console.WriteLine($"Note {note.NoteId} ({note.Timestamp}): {note.Text}");

                var backupPath = Path.Combine(args[0], "CyveTorCore.backup.db");
                // The temporary file sits beside the backup in the data folder; Wait rethrows any
                // failure as an AggregateException.
                container.Resolve<ISqliteDatabaseBackupService>()
                    .BackupAsync(backupPath, Path.Combine(args[0], "CyveTorCore.backup.tmp"), true, null, CancellationToken.None)
                    .Wait();
                Console.WriteLine($"Backup: {backupPath}");
            }

            return 0;
        }

        public class Note
        {
            public int NoteId { get; set; }

            public string Text { get; set; }

            public string Timestamp { get; set; }
        }
    }
}
