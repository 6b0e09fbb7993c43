using System;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Microsoft.Data.Sqlite;
using Shared.Storage.DatabaseEncryption;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Reporting.ActivityReport;

namespace Shared.Storage.Sqlite.DatabaseEncryption
{
    public class SqliteDatabaseEncryptionService : ISqliteDatabaseEncryptionService
    {
        private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
        private readonly SqliteActivityReportDatabaseProvider _sqlActivityReportDatabaseProvider;
        private readonly SqliteDocumentDatabaseConnectionInfoProvider _sqlDocumentDatabaseConnectionInfoProvider;
        private readonly ISqliteConnectionStringFactory _sqliteConnectionStringFactory;

        public SqliteDatabaseEncryptionService(
            IGlobalAppSettingsSnapshot appSettingsSnapshot, 
            SqliteActivityReportDatabaseProvider sqlActivityReportDatabaseProvider, 
            SqliteDocumentDatabaseConnectionInfoProvider sqlDocumentDatabaseConnectionInfoProvider,
            ISqliteConnectionStringFactory sqliteConnectionStringFactory)
        {
            _appSettingsSnapshot = appSettingsSnapshot;
            _sqlActivityReportDatabaseProvider = sqlActivityReportDatabaseProvider;
            _sqlDocumentDatabaseConnectionInfoProvider = sqlDocumentDatabaseConnectionInfoProvider;
            _sqliteConnectionStringFactory = sqliteConnectionStringFactory;
        }

        public async Task<bool> CheckPasswordAsync(string password, CancellationToken cancellationToken)
        {
            // Builds connection info for the core database with the candidate password in place of
            // the stored one.
            var connectionInfo = _sqlDocumentDatabaseConnectionInfoProvider.ConnectionInfoWithPassword(password);

            var databasePath = new SqliteConnectionStringBuilder(connectionInfo.ConnectionString).DataSource;
            // A missing core file counts as a match, so any password is accepted before the
            // database exists.
            if (!File.Exists(databasePath))
                return true;

            using (var connection = new SqliteConnection(connectionInfo.ConnectionString))
            {
                try
                {
                    await connection.OpenAsync(connectionInfo.Password, true, cancellationToken).ConfigureAwait(false);
                    return true;
                }
                catch (SqliteException ex) when (ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_NOTADB) // file is not a database (wrong password)
                {
                    // SQLCipher reports a key that cannot decrypt the file as "not a database", so
                    // only this error code becomes a false result rather than an exception.
                    return false;
                }
                catch (Exception ex)
                {
                    // Any other open failure, such as a locked or unreadable file, is logged and
                    // propagated instead of being taken as a wrong password.
                    ApplicationLog.WriteError(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// The core database is handled before the reports database. If the core step throws, the
        /// reports database is left unchanged and the error is logged and rethrown.
        /// </summary>
        public async Task EncryptAsync(
            string newPassword, 
            bool encryptCoreDatabase, bool encryptReportsDatabase, 
            CancellationToken cancellationToken)
        {
            try
            {
                if (encryptCoreDatabase)
                {
                    ApplicationLog.WriteInfo("Setting password for core database.");
                    await EncryptCoreDatabaseAsync(newPassword, cancellationToken).ConfigureAwait(false);
                }
                else
                    ApplicationLog.WriteInfo("Setting password for core database skipped.");


                if (encryptReportsDatabase)
                {
                    ApplicationLog.WriteInfo("Setting password for reports database.");
                    await EncryptReportsDatabaseAsync(newPassword, cancellationToken).ConfigureAwait(false);
                }
                else
                    ApplicationLog.WriteInfo("Setting password for reports database skipped.");
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                throw;
            }
        }

        private async Task EncryptCoreDatabaseAsync(string newPassword, CancellationToken cancellationToken)
        {
            await EncryptDatabaseAsync(
                newPassword,
                _sqlDocumentDatabaseConnectionInfoProvider.ConnectionInfo, 
                cancellationToken).ConfigureAwait(false);
        }

        private async Task EncryptReportsDatabaseAsync(string newPassword, CancellationToken cancellationToken)
        {
            await EncryptDatabaseAsync(
                newPassword,
                _sqlActivityReportDatabaseProvider.ConnectionInfo, 
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The temp directory is read from the settings snapshot on every call, not cached in the
        /// service.
        /// </summary>
        private Task EncryptDatabaseAsync(string newPassword, SqlConnectionInfo connectionInfo, CancellationToken cancellationToken)
        {
            return SetPasswordAsync(connectionInfo, _appSettingsSnapshot.TempDir(), newPassword, cancellationToken);
        }

        /// <summary>
        /// Opens the database with its current password before comparing. Even when nothing
        /// changes, the stored password must therefore still open the file.
        /// </summary>
        private async Task SetPasswordAsync(SqlConnectionInfo connectionInfo, string tempDir, string newPassword, CancellationToken cancellationToken)
        {
            var databasePath = new SqliteConnectionStringBuilder(connectionInfo.ConnectionString).DataSource;
            var oldPassword = connectionInfo.Password;
            // Both passwords have "" mapped to null. For example, old "" with new null becomes
            // null == null and returns early, and either being null means unencrypted for the
            // branch below.
            oldPassword = oldPassword == "" ? null : oldPassword;
            newPassword = newPassword == "" ? null : newPassword;

            using (var connection = new SqliteConnection(connectionInfo.ConnectionString))
            {
                await connection.OpenAsync(connectionInfo.Password, true, cancellationToken).ConfigureAwait(false);

                if (oldPassword == newPassword)
                    return;

                var quotedNewPassword = await connection.QuoteAsync(newPassword ?? string.Empty, cancellationToken).ConfigureAwait(false);

                // Going from plain to encrypted or back is done by exporting into a new file.
                // Changing one key to another stays in place with rekey.
                if (oldPassword == null || newPassword == null)
                {
                    var tempDbPath = Path.Combine(tempDir, PathGenerator.GetNextFreeFilePath(Path.GetFileName(databasePath), ".pwdtemp"));
                    try
                    {
                        // The target is created first with the new password, so the ATTACH key
                        // below matches the file's key.
                        await CreateEmptyDatabaseAsync(tempDbPath, newPassword, cancellationToken).ConfigureAwait(false);

                        var quotedTempDbPath = await connection.QuoteAsync(tempDbPath, cancellationToken).ConfigureAwait(false);
                        // Attaches the temp file as tempx with the new key. sqlcipher_export then
                        // copies the schema and data of the open main database into it.
                        await connection.ExecuteNonQueryAsync(
                            $"attach database {quotedTempDbPath} AS tempx key {quotedNewPassword}", 
                            null, cancellationToken).ConfigureAwait(false);
                        await connection.ExecuteNonQueryAsync(
                            "select sqlcipher_export('tempx')", 
                            null, cancellationToken).ConfigureAwait(false);
                        await connection.ExecuteNonQueryAsync(
                            "detach database tempx", 
                            null, cancellationToken).ConfigureAwait(false);
                        // The connection is closed before ReplaceFile, so the original file is no
                        // longer held open when it is moved.
                        connection.Close();

                        ReplaceFile(databasePath, tempDbPath, tempDir);
                    }
                    finally
                    {
                        // After success, ReplaceFile has already moved the temp file away. This
                        // delete therefore only cleans up a temp file left by a failure.
                        if (File.Exists(tempDbPath))
                            File.Delete(tempDbPath);
                    }
                }
                else
                {
                    // Re-encrypts the open database in place from the old key to the new one.
                    await connection.ExecuteNonQueryAsync(
                        $"PRAGMA rekey = {quotedNewPassword}", 
                        null, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Refuses an existing path so that an unrelated file is never attached and overwritten by
        /// the export. Opening the connection with the create flag is what creates the file.
        /// </summary>
        private async Task<string> CreateEmptyDatabaseAsync(string path, string password, CancellationToken cancellationToken)
        {
            if (File.Exists(path))
                throw new InvalidOperationException($"File {path} already exists.");

            var connectionString = _sqliteConnectionStringFactory.CreateConnectionString(path, password, true);

            using (var connection = new SqliteConnection(connectionString))
            {
                await connection.OpenAsync(password, true, cancellationToken).ConfigureAwait(false);
            }

            return path;
        }

        /// <summary>
        /// Moves the original into tempDir under a ".replacetemp" name before moving the
        /// replacement in. If that second move fails, the original is moved back and the error
        /// rethrown. The set-aside copy is deleted only after the swap succeeds.
        /// </summary>
        private void ReplaceFile(string path, string replaceWithPath, string tempDir)
        {
            var backupPath = Path.Combine(tempDir, PathGenerator.GetNextFreeFilePath(Path.GetFileName(path), ".replacetemp"));
            File.Move(path, backupPath);

            try
            {
                File.Move(replaceWithPath, path);
            }
            catch
            {
                File.Move(backupPath, path);
                throw;
            }

            File.Delete(backupPath);
        }
    }
}
