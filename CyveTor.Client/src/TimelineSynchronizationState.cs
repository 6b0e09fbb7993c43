using Oblatix.CyveTor.Shared.SystemInformation;
using Shared.Storage;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client
{
	/// <summary>
	/// Where a timeline stands on one side of a synchronization: its home environment (the one that
	/// writes it), schema, last change id, changes not yet public, and last garbage-collected change id.
	/// </summary>
	public class TimelineSynchronizationState
	{
		public TimelineSynchronizationState(string timelineKey, string name, SystemEnvironment homeEnvironment, ChangeLogSchemaType schemaType,
			RandomSequence lastChangeId, int privateChangeCount, RandomSequence lastGarbageCollectedChangeId, bool isPublic,
			TimelineUpdateProtocol updateProtocol)
		{
			TimelineKey = timelineKey;
			Name = name;
			HomeEnvironment = homeEnvironment;
			SchemaType = schemaType;
			LastChangeId = lastChangeId;
			PrivateChangeCount = privateChangeCount;
			LastGarbageCollectedChangeId = lastGarbageCollectedChangeId;
			IsPublic = isPublic;
			UpdateProtocol = updateProtocol;
		}

		public string TimelineKey { get; }
		public string Name { get; }
		public SystemEnvironment HomeEnvironment { get; }
		public ChangeLogSchemaType SchemaType { get; }
		public RandomSequence LastChangeId { get; }
		public int PrivateChangeCount { get; }
		public RandomSequence LastGarbageCollectedChangeId { get; }
		public bool IsPublic { get; }
		public TimelineUpdateProtocol UpdateProtocol { get; }
	}
}
