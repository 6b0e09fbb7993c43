using Shared.Storage.Reporting.Generator;

namespace Shared.Storage.Reporting
{
    public static class ReportNames
    {
        /// <summary>
        /// The name of the report a generator makes: its type name without "Generator", e.g.
        /// ActivityReportGenerator gives "ActivityReport".
        /// </summary>
        public static string Get<T>() where T : IReportGenerator
        {
            var name = typeof(T).Name;
            return name.EndsWith("Generator") ? name.Substring(0, name.Length - "Generator".Length) : name;
        }

        /// <summary>
        /// The name under which the report's shared parts (users, categories) are stored.
        /// </summary>
        public static string GetPublicName(string reportName)
        {
            return reportName + "/Public";
        }
    }
}
