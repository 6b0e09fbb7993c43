namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The schema names under the names the timeline plug-in helpers read.
    /// </summary>
    public partial class SourceTimeline
    {
        public string BaseSchemaName => GenericTypeName;

        public string SchemaName => TypeName;
    }
}
