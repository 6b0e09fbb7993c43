using System;
using System.IO;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Stand-in for the old client's installation on this machine: where it kept its database by
    /// default (under the user's local application data).
    /// </summary>
    public class ClientEnvironment
    {
        public static ClientEnvironment Current { get; } = new ClientEnvironment();

        public string DefaultDatabasePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyveTor", "CyveTor.sdf");
    }
}
