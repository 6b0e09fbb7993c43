using Shared.Storage;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Storage.Synchronization
{
	/// <summary>
	/// The document (type "TimelineReplica", id = timeline key) that marks a local timeline as the replica
	/// of a timeline homed in another environment.
	/// </summary>
	public class TimelineReplicaDto
	{
		public string TimelineKey { get; set; }
		public string Name { get; set; }
		public string SchemaName { get; set; }
		public string HomeEnvironmentId { get; set; }
		public string HomeDeviceName { get; set; }
		public string Timestamp { get; set; }

		public static DocumentConfiguration<TimelineReplicaDto> CreateConfiguration() =>
			DocumentConfiguration.Create<TimelineReplicaDto>()
				.SetDocumentType("TimelineReplica")
				.SetId(r => r.TimelineKey, true)
				.DisableSequence()
				.SetComputedTimestamp(r => r.Timestamp, t => RandomSequence.Parse(t).Next().Format())
				.DoNotSerialize(r => r.Timestamp)
				.SetUpdateDocumentMetadata((r, metadata) =>
				{
					r.TimelineKey = metadata.Id;
					r.Timestamp = metadata.Timestamp;
					return r;
				});
	}
}
