/*
 * Three scope choices numbered 0 to 2, so default(ApplyTo) is All.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    public enum ApplyTo
    {
        All,
        Selected,
        NotSelected
    }
}
