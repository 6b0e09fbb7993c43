using Shared.Storage.Reporting.Generator;

namespace Shared.Storage.Reporting.ActivityReport
{
    public class ActivityReportGenerator : IReportGenerator
    {
    }
}
