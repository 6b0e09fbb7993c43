/*
 * Report document body: the report name used as id and its timestamp text.
 */
namespace Shared.Storage.Reporting.UserReporting.Sql
{
    public class UserReportDto
    {
        public string ReportName { get; set; }
        public string Timestamp { get; set; }
    }
}
