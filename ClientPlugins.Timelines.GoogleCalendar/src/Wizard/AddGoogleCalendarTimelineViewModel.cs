/*
 * Runs a wizard page that either creates a new Google Calendar timeline or edits the one already
 * held in the wizard state. For a new timeline, the authorize command requests credentials under
 * an id generated per page instance and then loads the calendar list. For an existing timeline,
 * the list loads as soon as the view loads, using the timeline's stored key, and its saved
 * calendars are pre-checked. When the wizard advances, the checked calendars are written into the
 * timeline, which is then added to the state's new or changed collection. Cancelling the wizard
 * during authorization cancels the pending credential request.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.Main.Views;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Core;
using Oblatix.CyveTor.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		/// <summary>
		/// A new timeline is saved with this id as its CalendarKey, so a later edit loads its
		/// calendars under the same key.
		/// </summary>
		private readonly string ApplicationId = Guid.NewGuid().ToString();
		private readonly ITimelineFactory timelineFactory;
		private readonly GoogleCalendarService googleCalendarService;
		private DelegateCommand authorizeCommand;
		private string title;
		private bool connectionStatusVisible;
		private Exception error;
		private GoogleCalendarListItem[] calendarList;
		private bool calendarListVisible;
		private UserCredential userCredential;
		/// <summary>
		/// Set only while Authorize awaits credentials, so OnCancel has something to cancel.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;

		public DelegateCommand AuthorizeCommand
		{
			get
			{
				return authorizeCommand;
			}
			private set
			{
				authorizeCommand = value;
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				if (title == value)
				{
					return;
				}
				title = value;
				OnPropertyChanged(nameof(Title));
			}
		}

		public bool ConnectionStatusVisible
		{
			get
			{
				return connectionStatusVisible;
			}
			set
			{
				if (connectionStatusVisible == value)
				{
					return;
				}
				connectionStatusVisible = value;
				OnPropertyChanged(nameof(ConnectionStatusVisible));
				// ConnectionSuccessful does not read this flag, but bindings re-read it whenever
				// authorization starts or ends.
				OnPropertyChanged(nameof(ConnectionSuccessful));
			}
		}

		public Exception Error
		{
			get
			{
				return error;
			}
			set
			{
				if (error == value)
				{
					return;
				}
				error = value;
				// Each change is handed to the error handler, including null when a successful
				// authorization clears the error.
				ErrorHandler.Handle(error, null);
				OnPropertyChanged(nameof(Error));
			}
		}

		public GoogleCalendarListItem[] CalendarList
		{
			get
			{
				return calendarList;
			}
			set
			{
				if (calendarList == value)
				{
					return;
				}
				calendarList = value;
				OnPropertyChanged(nameof(CalendarList));
			}
		}

		public bool CalendarListVisible
		{
			get
			{
				return calendarListVisible;
			}
			set
			{
				if (calendarListVisible == value)
				{
					return;
				}
				calendarListVisible = value;
				OnPropertyChanged(nameof(CalendarListVisible));
			}
		}

		public bool ConnectionSuccessful
		{
			get
			{
				// An existing timeline counts as connected only once this page holds credentials;
				// in every other case, success means no error is recorded.
				if (State.Timeline != null && userCredential == null)
				{
					return false;
				}
				return Error == null;
			}
		}

		public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
		{
			this.timelineFactory = timelineFactory;
			this.googleCalendarService = googleCalendarService;
			HelpTopic = WebTopics.HelpAddGoogleTimeline;
			Title = LanguageMessages.AddGoogleTimelineDefaultName;
			PageTitle = LanguageMessages.AddGoogleTimelineDefaultName;
			AuthorizeCommand = new DelegateCommand(Authorize);
		}

		public override async void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			bool isNewTimeline = State.Timeline == null;
			if (!isNewTimeline)
			{
				Title = string.IsNullOrEmpty(State.Timeline.DisplayName) ? LanguageMessages.AddGoogleTimelineDefaultName : State.Timeline.DisplayName;
				try
				{
					await LoadCalendars();
				}
				catch (Exception ex)
				{
					Error = ex;
				}
			}
			// Back is disabled when editing, since the page then starts on an existing timeline.
			WizardManager.SetCanMoveBack(isNewTimeline);
		}

		/// <summary>
		/// This is async void with no caller awaiting it, so every failure is caught here.
		/// Calendars load even after a failed or cancelled authorization, and Next is enabled
		/// whatever the outcome.
		/// </summary>
		private async void Authorize()
		{
			try
			{
				IsBusy = true;
				ConnectionStatusVisible = true;
				cancellationTokenSource = new CancellationTokenSource();
				await AuthorizeUser(cancellationTokenSource.Token);
				Error = null;
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				// A cancellation lands in the empty catch above and keeps the earlier credential
				// and Error; any other failure discards the credential.
				userCredential = null;
				Error = ex;
			}
			finally
			{
				ConnectionStatusVisible = false;
				IsBusy = false;
				// Cleared so that OnCancel after authorization does nothing.
				cancellationTokenSource = null;
			}
			try
			{
				await LoadCalendars();
			}
			catch (Exception ex)
			{
				Error = ex;
			}
			OnPropertyChanged(nameof(ConnectionSuccessful));
			IsNextEnabled = true;
		}

		private async Task LoadCalendars()
		{
			// Any timeline already in the state must be a GoogleCalendarTimeline, or this cast
			// throws.
			GoogleCalendarTimeline timeline = (GoogleCalendarTimeline)State.Timeline;
			if (timeline == null)
			{
				CalendarList = await googleCalendarService.GetCalendarList(ApplicationId);
			}
			else
			{
				CalendarList = await googleCalendarService.GetCalendarList(timeline.CalendarKey);
				if (timeline.CalendarsToShow != null)
				{
					// Example: saved ids {a, b} with listed ids {a, c} checks only a, and b is
					// dropped at the next save.
					EnumerableHelper.Each(CalendarList, delegate(GoogleCalendarListItem i)
					{
						if (timeline.CalendarsToShow.Contains(i.Id))
						{
							i.IsChecked = true;
						}
					});
				}
			}
			CalendarListVisible = true;
		}

		public override async Task<bool> CanMoveToNextPage()
		{
			// SaveTimeline sets bound properties and wizard state, so it runs through the UI
			// dispatcher.
			return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke<bool>(() => SaveTimeline()));
		}

		private async Task<bool> AuthorizeUser(CancellationToken cancellationToken)
		{
			userCredential = await googleCalendarService.GetCredentialsAsync(ApplicationId, cancellationToken);
			return userCredential != null;
		}

		private bool SaveTimeline()
		{
			// Next is re-enabled only when no calendar is selected; a successful save or a missing
			// credential leaves it disabled.
			IsNextEnabled = false;
			GoogleCalendarTimeline timeline;
			if (State.Timeline == null)
			{
				if (userCredential == null)
				{
					return false;
				}
				timeline = (GoogleCalendarTimeline)timelineFactory.Create(GoogleCalendarLoaderPlugin.TimelineTypeName, "Google Calendar");
				timeline.TypeName = GoogleCalendarLoaderPlugin.TimelineTypeName;
				timeline.CalendarKey = ApplicationId;
				timeline.Description = "";
			}
			else
			{
				timeline = (GoogleCalendarTimeline)State.Timeline;
			}
			timeline.DisplayName = string.IsNullOrEmpty(Title) ? LanguageMessages.AddGoogleTimelineDefaultName : Title;
			// The refresh interval is fixed at fifteen minutes for new and edited timelines alike.
			timeline.UpdateInterval = TimeSpan.FromMinutes(15);
			// CalendarList is still null if loading never finished; no list then means no calendar selected.
			GoogleCalendarListItem[] selectedCalendars = (CalendarList ?? new GoogleCalendarListItem[0]).Where(i => i.IsChecked).ToArray();
			if (!selectedCalendars.Any())
			{
				Error = new Exception("Select at least one calendar.");
				IsNextEnabled = true;
				return false;
			}
			timeline.CalendarsToShow = selectedCalendars.Select(i => i.Id).ToArray();
			if (State.Timeline == null)
			{
				State.NewTimelines.Add(timeline);
			}
			else
			{
				State.ChangedTimelines.Add(timeline);
			}
			return true;
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			// Returns null because this is the final page.
			return null;
		}

		public override bool IsLastPage => true;

		protected override void OnCancel()
		{
			// Only acts while a credential request is pending, and swaps the message buttons to
			// Cancel just in that case.
			if (cancellationTokenSource != null)
			{
				cancellationTokenSource.Cancel();
				MessageButtons = Oblatix.CyveTor.Client.Main.Views.MessageButtons.Cancel;
			}
		}
	}
}
