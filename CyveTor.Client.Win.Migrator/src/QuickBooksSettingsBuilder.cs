/*
 * Reads the QuickBooks export settings from the source database and copies their eleven fields,
 * one to one, into a new storage-side QuickBooksSettings object.
 */
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.QuickBooksSettings;

internal class QuickBooksSettingsBuilder
{
	/// <summary>
	/// The cancellation token is used only for the database read; the copying that follows does not
	/// check it.
	/// </summary>
	public static QuickBooksSettings Create(
		SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
	{
		var sourceSettings =
			sourceDatabaseReader.GetQuickBooksExportSettings(cancellationToken);

		// When the source has no export settings, null is passed on instead of an empty settings
		// object.
		if (sourceSettings == null)
			return null;

		var settings = new QuickBooksSettings();

		// Each value is assigned as it stands, without conversion or range checks.
		settings.AccountYear = sourceSettings.AccountYear;
		settings.AncestorRuleTimeFrames = sourceSettings.AncestorRuleTimeFrames;
		settings.ClientId = sourceSettings.ClientId;
		settings.Country = sourceSettings.Country;
		settings.ExistingCustomerMatching = sourceSettings.ExistingCustomerMatching;
		settings.ExistingEmployeeMatching = sourceSettings.ExistingEmployeeMatching;
		settings.ExportDisabled = sourceSettings.ExportDisabled;
		settings.LastExportFailed = sourceSettings.LastExportFailed;
		settings.LastRanTime = sourceSettings.LastRanTime;
		settings.PunchInTimeHour = sourceSettings.PunchInTimeHour;
		settings.PunchOutTimeHour = sourceSettings.PunchOutTimeHour;

		return settings;
	}
}
