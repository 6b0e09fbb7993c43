using System;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseInitialization.Sql
{
    /// <summary>
    /// Records in the database that it is now at the given version.
    /// </summary>
    public delegate DatabaseVersionRow SetDatabaseVersion(IDatabaseQueryable queryable, string databaseName, Version version);

    /// <summary>
    /// One step of a database's version chain: brings the database from the version before to
    /// Version. latestVersionRow is null for a database with no version yet.
    /// </summary>
    public interface ISqlDatabaseVersionUpdater
    {
        Version Version { get; }

        bool ContainsPatch { get; }

        DatabaseVersionRow Upgrade(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable, string databaseName,
            DatabaseVersionRow latestVersionRow, SetDatabaseVersion setDatabaseVersion);

        void Patch(IDatabaseQueryable queryable, string databaseName);
    }
}
