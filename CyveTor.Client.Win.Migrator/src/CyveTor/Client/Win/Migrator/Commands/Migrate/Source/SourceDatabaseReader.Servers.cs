using System;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// The synchronization servers to take over into the settings, with their count. The old
        /// schema flags no server as the active one: the first (lowest id) is the one the client
        /// used, and becomes the primary server. Each server keeps its id in the target.
        /// </summary>
        public Tuple<int?, SettingsServerDto[]> GetSettingsServers(ISourceTagStore sourceTagStore, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            var servers = GetServers(cancellationToken).OrderBy(x => x.Id).ToArray();
            var result = servers.Select((x, i) => new SettingsServerDto
            {
                Id = x.Id,
                Name = x.ServerName,
                Url = x.ServerUrl,
                User = x.ServerUser,
                Active = i == 0,
            }).ToArray();

            foreach (var server in servers)
                migrationInfo.SourceServerIdToTargetServerIdMap[server.Id] = server.Id.ToString();
            if (servers.Any())
                migrationInfo.SetPrimaryServer(servers[0].Id);

            return Tuple.Create<int?, SettingsServerDto[]>(servers.Length, result);
        }

        /// <summary>
        /// The old schema keeps no deletion records for projects or tags: nothing is found deleted.
        /// </summary>
        public SourceTagSourceInstanceDocument ReadDeletedProjectCacheDocumentForProjectId(int projectId, CancellationToken cancellationToken)
        {
            return null;
        }

        public SourceTagSourceInstanceDocument ReadDeletedCachedTagDocumentForTagId(int tagId, CancellationToken cancellationToken)
        {
            return null;
        }
    }
}
