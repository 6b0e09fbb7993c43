using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	/// <summary>
	/// Source database settings. If source database is and SQL server than InstanceName and IsDefaultInstanceName are provided
	/// </summary>
	public class SourceDatabaseSettings
	{
		private readonly string databaseId;
		private readonly string instanceName;
		private readonly bool? isDefaultInstanceName;
		private readonly string databasePath;
		private readonly bool? isServerDatabase;
		private readonly string databaseName;

		public string DatabaseId
		{
			get { return databaseId; }
		}

		public string InstanceName
		{
			get { return instanceName; }
		}

		public bool? IsDefaultInstanceName
		{
			get { return isDefaultInstanceName; }
		}

		public string DatabasePath
		{
			get { return databasePath; }
		}

		public bool? IsServerDatabase
		{
			get { return isServerDatabase; }
		}

		public string DatabaseName
		{
			get { return databaseName; }
		}

		/// <summary>
		/// InstanceName and IsDefaultInstanceName are nullable, so they can be left unset when the
		/// source is not SQL Server. The stored JSON fills the parameters by name.
		/// </summary>
		public SourceDatabaseSettings(string databaseId, string instanceName, bool? isDefaultInstanceName, string databasePath = null, bool? isServerDatabase = null, string databaseName = null)
		{
			this.databaseId = databaseId;
			this.instanceName = instanceName;
			this.isDefaultInstanceName = isDefaultInstanceName;
			this.databasePath = databasePath;
			this.isServerDatabase = isServerDatabase;
			this.databaseName = databaseName;
		}
	}

	/// <summary>
	/// Represents a source activity for transfer to new database
	/// </summary>
	public partial class SourceActivity
	{
		/// <summary>
		/// Immutable snapshot of one source row; all values are set once in the constructor.
		/// </summary>
		private readonly int activityId;
		private readonly string displayName;
		/// <summary>
		/// Group and group list ids are nullable because an activity need not belong to a group.
		/// </summary>
		private readonly int? groupId;
		private readonly int? groupListId;
		private readonly DateTimeOffset startTime;
		private readonly DateTimeOffset endTime;
		/// <summary>
		/// Raw XML text data, turned into key/value pairs by
		/// SourceEntityTextDataHelper.GetMappedValuesFromTextData.
		/// </summary>
		private readonly string textData;

		public int ActivityId
		{
			get { return activityId; }
		}
		public string DisplayName
		{
			get { return displayName; }
		}
		public int? GroupId
		{
			get { return groupId; }
		}
		public int? GroupListId
		{
			get { return groupListId; }
		}
		public DateTimeOffset StartTime
		{
			get { return startTime; }
		}
		public DateTimeOffset EndTime
		{
			get { return endTime; }
		}
		public string TextData
		{
			get { return textData; }
		}

		public SourceActivity(int activityId, string displayName, int? groupId, int? groupListId, DateTimeOffset startTime, DateTimeOffset endTime, string textData)
		{
			this.activityId = activityId;
			this.displayName = displayName;
			this.groupId = groupId;
			this.groupListId = groupListId;
			this.startTime = startTime;
			this.endTime = endTime;
			this.textData = textData;
		}
	}
}
