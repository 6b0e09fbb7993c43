/*
 * Holds one batch of team changes for a single report write: the report timestamp it is based on,
 * the teams to create or update, and the team ids to delete.
 */
namespace Shared.Storage.Reporting.TeamReporting
{
    public class TeamReportUpdate
    {
        public RandomSequence Timestamp { get; }
        public ReportTeam[] CreateTeams { get; }
        public ReportTeam[] UpdateTeams { get; }
        public int[] DeleteTeams { get; }

        public TeamReportUpdate(RandomSequence timestamp, ReportTeam[] createTeams, ReportTeam[] updateTeams, int[] deleteTeams)
        {
            Timestamp = timestamp;
            CreateTeams = createTeams;
            UpdateTeams = updateTeams;
            DeleteTeams = deleteTeams;
        }
    }
}
