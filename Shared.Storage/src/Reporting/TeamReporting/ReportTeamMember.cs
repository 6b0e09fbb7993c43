/*
 * Plain data for one team member: user id and device display name.
 */
namespace Shared.Storage.Reporting.TeamReporting
{
    public class ReportTeamMember
    {
        public int UserId { get; set; }
        public string DeviceDisplayName { get; set; }
    }
}
