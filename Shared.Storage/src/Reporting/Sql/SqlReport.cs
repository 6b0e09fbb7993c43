/*
 * Pairs a Report with its database id and soft-deletion flag, and converts to and from ReportDto;
 * the RandomSequence position and timestamp are stored in the DTO as formatted strings and parsed
 * back on read.
 */
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Reporting.Sql
{
	public class SqlReport
	{
		public Report Report { get; set; }

		public int ReportId { get; set; }

		public bool MarkedForDeletion { get; set; }

		public static SqlReport CreateFromDto(ReportDto dto)
		{
			return new SqlReport
					{
							ReportId = dto.ReportId,
							MarkedForDeletion = dto.MarkedForDeletion,
							Report = new Report(dto.SubscriptionKey,
										dto.ReportName,
										dto.TimelineKey,
										dto.TimelinePublishKey,
										RandomSequence.Parse(dto.SubscriptionPosition),
										dto.UpdatedUtcTime,
										RandomSequence.Parse(dto.Timestamp))
					};
		}

		public ReportDto CreateDto()
		{
			return new ReportDto()
			{
				ReportId = ReportId,
				MarkedForDeletion = MarkedForDeletion,
				SubscriptionKey = Report.SubscriptionKey,
				ReportName = Report.ReportName,
				TimelineKey = Report.TimelineKey,
				TimelinePublishKey = Report.TimelinePublishKey,
				SubscriptionPosition = Report.SubscriptionPosition?.Format(),
				UpdatedUtcTime = Report.UpdatedUtcTime,
				Timestamp = Report.Timestamp?.Format()
			};
		}
	}
}
