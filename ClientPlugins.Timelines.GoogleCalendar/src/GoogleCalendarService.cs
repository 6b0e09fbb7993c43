/*
 * Reads a user's calendars and events from Google Calendar with read-only OAuth access, keyed by a
 * timeline key. Each public operation first gets a credential from GetCredentialsAsync, whose
 * tokens are cached in a file store under the key path, then builds a CalendarService on it.
 * GetCalendarList turns the account's calendars into unchecked picker items with WPF brushes.
 * GetCalendarEvents filters the calendars by id and fetches each one's events in a time range,
 * colouring each group from the palette that GetColors loads once into CalendarColors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Oblatix.CyveTor.Common;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarService
	{
		/// <summary>
		/// The true argument makes the store treat keyPath as a full folder path.
		/// </summary>
		private readonly FileDataStore _dataStore;
		private readonly string _clientId;
		private readonly string _clientSecret;
		/// <summary>
		/// Maps calendar color ids to their definitions; it stays null until GetColors runs, and
		/// GetCalendarEvents looks it up by each calendar's ColorId.
		/// </summary>
		public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

		public GoogleCalendarService(string keyPath)
		{
			_clientId = "***REMOVED***.apps.googleusercontent.com";
			_clientSecret = "***REMOVED***";
			_dataStore = new FileDataStore(keyPath, true);
		}

		public async Task GetColors(string timelineKey)
		{
			var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);

			var service = new CalendarService(
				new BaseClientService.Initializer
				{
					HttpClientInitializer = credentials,
					ApplicationName = "CyveTor Google Calendar Loader"
				});

			var colors = await service.Colors.Get().ExecuteAsync();
			// Only the calendar palette is kept; the event palette in the same response is
			// dropped.
			CalendarColors = colors.Calendar;
		}

		/// <summary>
		/// A stored token for timelineKey is reused; otherwise the broker starts the browser
		/// sign-in.
		/// </summary>
		public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
		{
			try
			{
				var secrets = new ClientSecrets
				{
					ClientId = _clientId,
					ClientSecret = _clientSecret
				};

				string[] scopes = { CalendarService.Scope.CalendarReadonly };

				return await GoogleWebAuthorizationBroker.AuthorizeAsync(
					secrets,
					scopes,
					timelineKey,
					cancellationToken,
					_dataStore).ConfigureAwait(false);
			}
			catch (ArgumentException)
			{
				// An ArgumentException becomes a user-facing exception with a fixed message, and
				// the original exception is not kept.
				throw new CyveTorUserException("Error acquiring Google.NET credentials.");
			}
		}

		public async Task<CalendarGroup[]> GetCalendarEvents(
			string timelineKey,
			DateTime from,
			DateTime to,
			string[] calendarIds)
		{
			// The palette is fetched only on the first call and shared by later calls.
			if (CalendarColors == null)
				await GetColors(timelineKey);

			var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);

			var service = new CalendarService(
				new BaseClientService.Initializer
				{
					HttpClientInitializer = credentials,
					ApplicationName = "CyveTor Google Calendar Loader"
				});

			var calendarList = await service.CalendarList.List().ExecuteAsync();
			// A null calendarIds keeps every calendar. Matches keep the account's list order, not
			// the order of calendarIds, and ids missing from the list are skipped.
			var calendarListItems = calendarList.Items.Where(x => calendarIds == null || calendarIds.Contains(x.Id));

			var groups = new List<CalendarGroup>();

			foreach (var calendarListItem in calendarListItems)
			{
				// Each calendar gets its own request, awaited one after another.
				var events = await GetCalendarEvents(
					service,
					calendarListItem.Id,
					from,
					to);

				var group = new CalendarGroup
				{
					Id = calendarListItem.Id,
					Title = calendarListItem.Summary,
					Color = System.Drawing.ColorTranslator.FromHtml(
						CalendarColors[calendarListItem.ColorId].Background).ToArgb(),
					CalendarEvents = events.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
				};

				groups.Add(group);
			}

			return groups.ToArray();
		}

		public async Task<Events> GetCalendarEvents(
			CalendarService service,
			string calendarId,
			DateTime from,
			DateTime to)
		{
			var request = service.Events.List(calendarId);

			request.TimeMin = from;
			request.TimeMax = to;
			// Recurring events are listed as their occurrences in the range; deleted events are left
			// out.
			request.SingleEvents = true;
			request.ShowDeleted = false;

			return await request.ExecuteAsync();
		}

		public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
		{
			var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);

			var service = new CalendarService(
				new BaseClientService.Initializer
				{
					HttpClientInitializer = credentials,
					ApplicationName = "CyveTor Google Calendar Loader"
				});

			var calendarList = await service.CalendarList.List().ExecuteAsync();

			return calendarList.Items.Select(CalendarListItemToViewModel).ToArray();
		}

		private System.Windows.Media.Color GetColorFromGoogleColor(string code)
		{
			// Codes without a leading '#' get one added, so "9fe1e7" becomes "#9fe1e7" before
			// parsing.
			var color = System.Drawing.ColorTranslator.FromHtml(code.StartsWith("#", StringComparison.Ordinal) ? code : $"#{code}");
			return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		private GoogleCalendarListItem CalendarListItemToViewModel(CalendarListEntry calendarListItem)
		{
			return new GoogleCalendarListItem
			{
				IsChecked = false,
				Id = calendarListItem.Id,
				Summary = calendarListItem.Summary,
				Description = calendarListItem.AccessRole,
				BackgroundColor = new System.Windows.Media.SolidColorBrush(GetColorFromGoogleColor(calendarListItem.BackgroundColor))
			};
		}
	}
}
