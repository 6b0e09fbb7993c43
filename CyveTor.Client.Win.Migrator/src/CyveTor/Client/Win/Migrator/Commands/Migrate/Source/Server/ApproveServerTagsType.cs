/*
 * Three settings numbered 0 to 2; an unset value means None.
 */
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public enum ApproveServerTagsType { None, Warn, Strict };
}
