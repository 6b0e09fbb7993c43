/*
 * Copies the live core document database into a backup file, which can carry its own password.
 * BackupAsync first clears or refuses an existing target. It then opens the source with its stored
 * password and a new database at tempPath with the given password, and copies the data with
 * SQLite's online backup. Only after the copy finishes does it move the temp file onto backupPath,
 * so a failed copy never leaves a partial file at the target.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.Sqlite.DocumentDb;

namespace Shared.Storage.Sqlite.DatabaseBackup
{
    public class SqliteDatabaseBackupService : ISqliteDatabaseBackupService
    {
        private readonly SqliteDocumentDatabaseConnectionInfoProvider _connectionInfoProvider;
        private readonly ISqliteConnectionStringFactory _sqliteConnectionStringFactory;

        public SqliteDatabaseBackupService(
            SqliteDocumentDatabaseConnectionInfoProvider connectionInfoProvider,
            ISqliteConnectionStringFactory sqliteConnectionStringFactory)
        {
            _connectionInfoProvider = connectionInfoProvider;
            _sqliteConnectionStringFactory = sqliteConnectionStringFactory;
        }

        public async Task BackupAsync(string backupPath, string tempPath, bool overwriteOld, string password, CancellationToken cancellationToken)
        {
            // With overwriteOld set, the old backup is deleted before copying starts, so a failure
            // later on leaves no backup at backupPath at all.
            if (File.Exists(backupPath))
            {
                if (!overwriteOld)
                    throw new IOException($"The file '{backupPath}' already exists.");

                File.Delete(backupPath);
            }

            using (var source = new SqliteConnection(_connectionInfoProvider.ConnectionInfo.ConnectionString))
            using (var destination = new SqliteConnection(_sqliteConnectionStringFactory.CreateConnectionString(tempPath, password, true)))
            {
                await source.OpenAsync(_connectionInfoProvider.ConnectionInfo.Password, false, cancellationToken).ConfigureAwait(false);
                await destination.OpenAsync(password, false, cancellationToken).ConfigureAwait(false);

                // The destination was created with the backup password, so the copy is keyed with
                // that password rather than the source's.
                source.BackupDatabase(destination);
            }

            File.Move(tempPath, backupPath);
        }
    }
}
