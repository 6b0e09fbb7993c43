using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Data.Sqlite;
using Oblatix.CyveTor.Shared.AppSettings;
using Shared.Storage;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.DatabaseEncryption;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DatabaseEncryption;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Xunit;

namespace CyveTor.Tests.Storage
{
    /// <summary>
    /// The storage core as a program joins it: the "Document" service provider registers it,
    /// DatabaseUpdater creates or upgrades the core database in a data folder of its own.
    /// </summary>
    public class StorageTests : IDisposable
    {
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _container;
        private readonly GlobalAppSettings _snapshot = new GlobalAppSettings();

        public StorageTests()
        {
            var builder = new ContainerBuilder();
            _snapshot.SetDefaultSource(new MemorySettingsSource(new Oblatix.CyveTor.Shared.DynamicSettings().With(nameof(_snapshot.TimelineDataPath), _dataPath)));
            builder.RegisterInstance<IGlobalAppSettingsSnapshot>(_snapshot);
            DatabaseServiceProviderAttribute.RegisterServices(builder, typeof(SqliteDocumentDatabaseServiceProvider).Assembly, "SQLite");
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            if (Directory.Exists(_dataPath))
                Directory.Delete(_dataPath, true);
        }

        public class Item
        {
            public int ItemId { get; set; }
            public string Name { get; set; }
            public string Group { get; set; }
            public string Timestamp { get; set; }
            public DateTime UpdatedUtcTime { get; set; }
        }

        private static DocumentConfiguration<Item> ItemConfiguration() => DocumentConfiguration.Create<Item>()
            .SetDocumentType("Item")
            .SetId(i => i.ItemId, false)
            .SetIndex(i => i.Group, false)
            .SetComputedKey(i => "name:" + i.Name)
            .SetComputedTimestamp(i => i.Timestamp, t => RandomSequence.Parse(t).Next().Format())
            .DoNotSerialize(i => i.Timestamp)
            .SetUpdatedUtcTime(i => i.UpdatedUtcTime, false)
            .SetUpdateDocumentMetadata((i, m) =>
            {
                i.ItemId = int.Parse(m.Id);
                i.Timestamp = m.Timestamp;
                i.UpdatedUtcTime = m.UpdatedUtcTime;
                return i;
            });

        private SqlConnectionInfo Core => _container.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>().ConnectionInfo;

        private string TempDir => _snapshot.TempDir();

        private string CorePath => Path.Combine(_dataPath, "CyveTorCore.db");

        private DocumentDatabase CreateCoreDatabase()
        {
            _container.Resolve<DatabaseUpdater>().UpdateDatabases();
            var documents = _container.Resolve<DocumentDatabase>();
            documents.Configure(ItemConfiguration());
            return documents;
        }

        private static object Scalar(string path, string sql, string password = null)
        {
            using (var connection = new SqliteConnection(new SqliteConnectionStringFactory().CreateConnectionString(path, password)))
            {
                connection.OpenAsync(password, true, None).Wait();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
        }

        [Fact]
        public async Task DocumentsAreStoredUpdatedQueriedAndDeletedAndAStaleUpdateIsRefused()
        {
            var documents = CreateCoreDatabase();

            var first = await documents.CreateAsync(new Item { Name = "a", Group = "g1" }, None);
            var second = await documents.CreateAsync(new Item { Name = "b", Group = "g2" }, None);
            Assert.Equal(new[] { 1, 2 }, new[] { first.ItemId, second.ItemId });
            Assert.Equal(1, RandomSequence.Parse(first.Timestamp).Sequence);

            Assert.Equal("b", (await documents.GetAsync<Item>(DocumentQuery.All.WithIds("2"), None)).Single().Name);
            Assert.Equal(1, (await documents.GetAsync<Item>(DocumentQuery.All.WithIndex("g1"), None)).Single().ItemId);
            Assert.Equal(1, (await documents.GetAsync<Item>(DocumentQuery.All.WithKeys("name:a"), None)).Single().ItemId);
            Assert.Equal(2, (await documents.GetAsync<Item>(DocumentQuery.All, None)).Length);

            first.Name = "a2";
            var updated = await documents.UpdateAsync(first, None);
            Assert.Equal(2, RandomSequence.Parse(updated.Timestamp).Sequence);
            Assert.Equal(1, (await documents.GetAsync<Item>(DocumentQuery.All.WithKeys("name:a2"), None)).Single().ItemId);
            Assert.Empty(await documents.GetAsync<Item>(DocumentQuery.All.WithKeys("name:a"), None));

            // first still carries the timestamp it was loaded with: someone else saved since.
            await Assert.ThrowsAsync<DBConcurrencyException>(() => documents.UpdateAsync(first, None));
            Assert.Equal(updated.Timestamp, (await documents.GetAsync<Item>(DocumentQuery.All.WithIds("1"), None)).Single().Timestamp);

            Assert.Equal(1, await documents.DeleteAsync<Item>(DocumentQuery.All.WithIds("1"), None));
            Assert.Equal(new[] { 2 }, (await documents.GetAsync<Item>(DocumentQuery.All, None)).Select(i => i.ItemId));
            await Assert.ThrowsAsync<DBConcurrencyException>(() => documents.UpdateAsync(updated, None));
        }

        [Fact]
        public void ADatabaseIsCreatedAtTheNewestVersionAndAnOlderOneIsUpgradedInOrder()
        {
            var updater = _container.Resolve<DatabaseUpdater>();
            var document = _container.Resolve<IEnumerable<DatabaseUpdaterRegistration>>().Single(r => r.Name == "Document" && r.ConnectionInfo.ConnectionString == Core.ConnectionString);

            // Leave the core database at 1.0.1.0, with a document stored before keys were filled.
            updater.Update(new DatabaseUpdaterRegistration("Document", Core, document.Updaters.Take(2).ToArray()));
            Assert.Equal("1.0.1.0", Scalar(CorePath, "select Value from Registry where RegistryKey = 'Database/Document/Version'"));
            using (var connection = new SqliteConnection(Core.ConnectionString))
            {
                connection.Open();
                connection.ExecuteNonQueryAsync("insert into Document (Id, DocumentType, UpdatedUtcTime, Timestamp, Content) values ('7', 'Item', '2020-01-01', '1.1', '{}')", null, None).Wait();
            }

            updater.UpdateDatabases();

            Assert.Equal("1.0.4.0", Scalar(CorePath, "select Value from Registry where RegistryKey = 'Database/Document/Version'"));
            Assert.Equal("7", Scalar(CorePath, "select [Key] from Document where Id = '7'"));
            Assert.Equal(1L, Scalar(CorePath, "select count(*) from sqlite_master where name = 'IX_Document_IndexValue'"));
            Assert.Equal("1.0.0.0", Scalar(CorePath, "select Value from Registry where RegistryKey = 'Database/Sequence/Version'"));
            // The old file was swapped out through a copy; it is kept in the temp folder.
            Assert.Single(Directory.GetFiles(TempDir, "*.Backup"));

            updater.UpdateDatabases();
            Assert.Single(Directory.GetFiles(TempDir, "*.Backup"));
        }

        [Fact]
        public void ADatabaseNewerThanTheProgramIsRefused()
        {
            var updater = _container.Resolve<DatabaseUpdater>();
            var document = _container.Resolve<IEnumerable<DatabaseUpdaterRegistration>>().Single(r => r.Name == "Document" && r.ConnectionInfo.ConnectionString == Core.ConnectionString);
            updater.Update(document);

            var ex = Assert.Throws<InvalidOperationException>(() =>
                updater.Update(new DatabaseUpdaterRegistration("Document", Core, document.Updaters.Take(3).ToArray())));
            Assert.Contains("1.0.4.0", ex.Message);
        }

        [Fact]
        public async Task TheBackupOpensWithTheSameContent()
        {
            var documents = CreateCoreDatabase();
            await documents.CreateAsync(new Item { Name = "kept", Group = "g" }, None);
            var backupPath = Path.Combine(_dataPath, "backup.db");
            var backup = _container.Resolve<ISqliteDatabaseBackupService>();

            await backup.BackupAsync(backupPath, Path.Combine(_dataPath, "backup.tmp"), false, null, None);

            var copy = new DocumentDatabase(_container.Resolve<SqliteSqlDatabaseProvider>(),
                new SqlDocumentDatabase(new SqliteDocumentDatabaseProvider(), null),
                _container.Resolve<ISqliteDatabaseProvider>().GetConnectionInfoWithNewPath(Core, backupPath));
            copy.Configure(ItemConfiguration());
            Assert.Equal("kept", (await copy.GetAsync<Item>(DocumentQuery.All, None)).Single().Name);
            Assert.False(File.Exists(Path.Combine(_dataPath, "backup.tmp")));

            await Assert.ThrowsAsync<IOException>(() => backup.BackupAsync(backupPath, Path.Combine(_dataPath, "backup.tmp"), false, null, None));
            await backup.BackupAsync(backupPath, Path.Combine(_dataPath, "backup.tmp"), true, null, None);
        }

        [Fact]
        public async Task AWrongPasswordIsRefusedAndReKeyingWorks()
        {
            var encryption = _container.Resolve<ISqliteDatabaseEncryptionService>();
            Assert.True(await encryption.CheckPasswordAsync("any", None)); // no database yet

            var connectionInfoProvider = _container.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>();
            Directory.CreateDirectory(_dataPath);
            var database = new SqliteDatabase(connectionInfoProvider.ConnectionInfo.ConnectionString, "old secret");
            using (var transaction = await database.StartTransactionAsync(None))
            {
                await transaction.ExecuteScriptAsync("create table T (X int); insert into T values (42);", None);
                transaction.Commit();
            }

            Assert.False(await encryption.CheckPasswordAsync("wrong", None));
            Assert.False(await encryption.CheckPasswordAsync("", None));
            Assert.True(await encryption.CheckPasswordAsync("old secret", None));

            // Re-key runs when the connection info carries the current password.
            var setPassword = typeof(SqliteDatabaseEncryptionService).GetMethod("SetPasswordAsync", BindingFlags.NonPublic | BindingFlags.Instance);
            await (Task)setPassword.Invoke(encryption, new object[] { connectionInfoProvider.ConnectionInfoWithPassword("old secret"), TempDir, "new 'secret'", None });

            Assert.False(await encryption.CheckPasswordAsync("old secret", None));
            Assert.True(await encryption.CheckPasswordAsync("new 'secret'", None));
            Assert.Equal(42L, Scalar(CorePath, "select X from T", "new 'secret'"));
        }

        [Fact]
        public async Task EncryptingAPlainDatabaseNeedsSqlcipherExportAndLeavesTheDatabaseAsItWas()
        {
            CreateCoreDatabase();

            var ex = await Assert.ThrowsAsync<SqliteException>(() => _container.Resolve<ISqliteDatabaseEncryptionService>().EncryptAsync("secret", true, false, None));

            Assert.Contains("sqlcipher_export", ex.Message);
            Assert.Equal("1.0.4.0", Scalar(CorePath, "select Value from Registry where RegistryKey = 'Database/Document/Version'"));
            Assert.Empty(Directory.GetFiles(TempDir, "*.pwdtemp"));
        }

        [Fact]
        public async Task TransactionsRunAfterCommitActionsOnlyOnCommitAndRollBackWhenDisposed()
        {
            CreateCoreDatabase();
            var database = _container.Resolve<SqliteSqlDatabaseProvider>().GetDatabase(Core);
            var ran = new List<string>();

            using (var transaction = await database.StartTransactionAsync(None))
            {
                await transaction.ExecuteNonQueryAsync("insert into Sequences (name, value) values ('rolled back', 1)", None);
                transaction.ExecuteAfterCommit(() => ran.Add("rolled back"));
            }

            using (var transaction = await database.StartTransactionAsync(None))
            {
                await transaction.InsertRowsAsync(DbTable.Create("Sequences", DbColumn.Create<string>("name"), DbColumn.Create<int>("value")),
                    new[] { DbRow.Create("committed", 5) }, None);
                transaction.ExecuteAfterCommit(() => ran.Add("committed"));
                Assert.Empty(ran);
                transaction.Commit();
            }

            Assert.Equal(new[] { "committed" }, ran);
            using (var connection = await database.OpenConnectionAsync(None))
                Assert.Equal(new object[] { "committed", 5L }, connection.EnumerateValues("select name, value from Sequences where name <> 'Document/Item'").Single());
        }

        [Fact]
        public async Task TimelineChangesAreReadBackByIdAndAStaleTimelineIsRefused()
        {
            CreateCoreDatabase();
            var service = _container.Resolve<ITimelineService>();
            var timeline = new Timeline("timeline/1", "publish/1", "Documents", ChangeLogSchemas.Document, null);
            var firstId = RandomSequence.Create();
            var values = new ChangeValues(new Dictionary<string, object> { { "Key", "k" }, { "GroupIds", new[] { 3, 4 } } });
            var first = new Change(firstId, ChangeType.Create, EntityTypes.GroupList, 1, 10, DateTimeOffset.UtcNow, values, null);
            var second = new Change(firstId.Next(), ChangeType.Update, EntityTypes.GroupList, 1, 10, DateTimeOffset.UtcNow, values, values);

            var updated = await service.AddChangesAsync(timeline, new[] { first }, null, null, false, None);
            updated = await service.AddChangesAsync(updated, new[] { second }, null, null, false, None);

            Assert.Equal(second.ChangeId, updated.GetLastChangeId());
            Assert.Equal(1, updated.EntityId);
            var read = (await service.GetChangesAsync("timeline/1", new[] { second.ChangeId, firstId }, None)).Changes;
            Assert.Equal(new[] { firstId, second.ChangeId }, read.Select(c => c.ChangeId));
            Assert.Equal(new[] { 3, 4 }, read[1].NewValues.GetValue<int[]>("GroupIds"));
            Assert.True(read[1].OldValues.ContainsKey("Key"));
            await Assert.ThrowsAsync<DBConcurrencyException>(() => service.AddChangesAsync(timeline, new[] { first }, null, null, false, None));
        }

        [Fact]
        public void RandomSequencesRoundTripAdvanceAndCompareByValue()
        {
            var sequence = new RandomSequence(41, 7);

            Assert.Equal(sequence, RandomSequence.Parse(sequence.Format()));
            Assert.NotSame(sequence, RandomSequence.Parse(sequence.Format()));
            Assert.Equal(42, sequence.Next().Sequence);
            Assert.NotEqual(new RandomSequence(41, 8), sequence);
            Assert.Null(RandomSequence.Parse(null));
            Assert.Throws<FormatException>(() => RandomSequence.Parse("41"));
        }
    }
}
