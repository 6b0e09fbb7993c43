/*
 * Backs the wizard page that adds or edits an Exchange calendar timeline. Bindable text and flags
 * sit in fields whose setters raise a change notification only when the value differs. When the
 * view loads with a timeline already in the wizard state, the fields are filled from it, with the
 * stored password decrypted. Moving on first resets an unparsable update interval to its default,
 * then succeeds only when TestConnection returns true; otherwise it reveals the connection status.
 * The page is the wizard's last and only step, as IsLastPage is true and GetNextPage yields null.
 */
using System;
using System.Windows;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Core;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Activities;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly IPasswordEncryptor passwordEncryptor;
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        /// <summary>
        /// Kept as text; whether it parses as whole minutes is only checked in CanMoveToNextPage.
        /// </summary>
        private string updateInterval;
        private string title;
        private bool connectionStatusVisible;
        private Exception error;
        private string username;
        private string password;

        public string UpdateInterval
        {
            get { return updateInterval; }
            set
            {
                if (updateInterval == value) return;
                updateInterval = value;
                OnPropertyChanged(_U("%04K"));
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title == value) return;
                title = value;
                OnPropertyChanged(_U("%05K"));
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            set
            {
                if (connectionStatusVisible == value) return;
                connectionStatusVisible = value;
                OnPropertyChanged(_U("%06K"));
            }
        }

        public Exception Error
        {
            get { return error; }
            set
            {
                if (error == value) return;
                error = value;
                OnPropertyChanged(_U("%07K"));
            }
        }

        public string Username
        {
            get { return username; }
            set
            {
                if (username == value) return;
                username = value;
                OnPropertyChanged(_U("%08K"));
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                if (password == value) return;
                password = value;
                OnPropertyChanged(_U("%09K"));
            }
        }

        /// <summary>
        /// Sets the defaults shown for a new timeline. The default title and interval resources are
        /// reused as fallbacks in OnViewLoaded and CanMoveToNextPage.
        /// </summary>
        public AddExchangeCalendarSourceTimelineViewModel(IPasswordEncryptor passwordEncryptor, ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory)
        {
            this.passwordEncryptor = passwordEncryptor;
            PageTitle = _U("%0LK");
            HelpTopic = WebTopics.HelpAddExchangeTimeline;
            Title = _U("%0MK");
            UpdateInterval = _U("%0OK");

            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // With no timeline in the state, the constructor defaults stay untouched.
            if (State.Timeline != null)
            {
                Title = string.IsNullOrEmpty(State.Timeline.DisplayName) ? _U("%0MK") : State.Timeline.DisplayName;

                // The cast throws InvalidCastException if the state holds a different timeline
                // class.
                var timeline = (ExchangeCalendarTimeline)State.Timeline;
                Username = timeline.Username;
                // TotalMinutes is a double, so 90 seconds shows as 1.5. int.TryParse later rejects
                // that text and replaces it with the default.
                UpdateInterval = timeline.UpdateInterval.TotalMinutes.ToString();
                Password = passwordEncryptor.Decrypt(timeline.EncryptedPassword);
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Runs on a pool thread but marshals the whole check back to the UI dispatcher
            // synchronously. As a result, the property setters and TestConnection run on the UI
            // thread, and the task's result is the delegate's bool.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
            {
                int updateIntervalMinutes;
                // For example, 15 passes and is kept, while empty text, abc or 2.5 are replaced;
                // the parsed number itself is not used afterwards.
                if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out updateIntervalMinutes))
                {
                    UpdateInterval = _U("%0OK");
                }

                if (TestConnection())
                {
                    return true;
                }

                ConnectionStatusVisible = true;
                return false;
            }));
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage
        {
            get { return true; }
        }
    }
}
