using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using ClientPlugins.Timelines.OutlookCalendar;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Exchange365WebService;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Ioc;
using Oblatix.CyveTor.Shared.ObjectBuilding;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using Outlook = OutlookObjectModel;
using Xunit;

namespace CyveTor.Tests.CalendarPlugins
{
    /// <summary>
    /// The client's part: registries, services and the [Plugin] class built with them.
    /// </summary>
    internal class CalendarHost : IServiceLocator, ITranslator
    {
        /// <summary>
        /// Public so tests can create timelines and get fetchers and loaders for the types the
        /// plug-in registers.
        /// </summary>
        public readonly TimelineTypeRegistry Timelines = new TimelineTypeRegistry();
        public readonly SourceTypeRegistry Sources = new SourceTypeRegistry();
        private readonly ServiceRegistry registry;
        private readonly object[] services;

        public CalendarHost(Type pluginType, string dataPath)
        {
            // Services the registry makes are built by an ObjectBuilder over this host, so their
            // dependencies resolve through GetInstance too.
            registry = new ServiceRegistry(new ObjectBuilder(this).Build);
            // Fixed instances; GetInstance checks these before the registry.
            services = new object[]
            {
                this, new ObjectBuilder(this), registry, Timelines, Sources, new PasswordEncryptor(),
                new PluginContext { Name = pluginType.Name, CommonPluginDataPath = dataPath, LocalPluginDataPath = dataPath },
            };
            // The built plug-in is not kept. The tests rely on its construction having registered
            // its types in Timelines and Sources.
            new ObjectBuilder(this).Build(pluginType);
        }

        public T GetInstance<T>()
        {
            // Lookup order is the fixed services, then the registry, then a fresh build. A type
            // found in neither list is built anew on every call, so it is never shared.
            var service = services.FirstOrDefault(s => s is T) ?? registry.GetAll<T>().FirstOrDefault();
            return service != null ? (T)service : (T)new ObjectBuilder(this).Build(typeof(T));
        }

        /// <summary>
        /// Returns the key unchanged and ignores args, so any text a test sees is the untranslated
        /// key.
        /// </summary>
        public string Translate(string key, params object[] args) => key;
    }

    public class CalendarPluginTests : IDisposable
    {
        /// <summary>
        /// DateTimeKind.Local, so ranges built from Day line up with event times that are read as
        /// local.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 14, 0, 0, 0, DateTimeKind.Local);
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder for tokens and the
        /// server file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "calendar-tests-" + Guid.NewGuid().ToString("N"));

        public CalendarPluginTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// For example, "14 09:00-14 09:15 Standup [Work (w)]": start and end as day and time, the
        /// title, then the group label.
        /// </summary>
        private static string Text(Activity a) => $"{a.GetStartTime():dd HH:mm}-{a.GetEndTime():dd HH:mm} {a.GetTitle()} [{a.GetGroup().GetLabel()}]";

        [Fact]
        public void GoogleFetcherReadsEachDayNewestFirstWithOccurrencesAndWithoutCancelledEvents()
        {
            // Colour id "7" is only in the calendar palette; "Home" is not among the calendars to show.
            File.WriteAllText(Path.Combine(folder, "server.json"), @"{
  ""colors"": { ""calendar"": { ""7"": { ""background"": ""#ac725e"" } }, ""event"": { ""1"": { ""background"": ""#dc2127"" } } },
  ""calendarList"": { ""items"": [ { ""id"": ""w"", ""summary"": ""Work"", ""colorId"": ""7"" }, { ""id"": ""h"", ""summary"": ""Home"", ""colorId"": ""7"" } ] },
  ""events"": {
    ""w"": { ""items"": [
      { ""id"": ""s"", ""summary"": ""Standup"", ""start"": { ""dateTime"": ""2026-12-01T09:00:00"" }, ""end"": { ""dateTime"": ""2026-12-01T09:15:00"" }, ""recurrence"": [ ""RRULE:FREQ=DAILY"" ] },
      { ""id"": ""n"", ""summary"": ""Night"", ""description"": ""Ops"", ""location"": ""Lab"", ""start"": { ""dateTime"": ""2026-12-14T23:00:00"" }, ""end"": { ""dateTime"": ""2026-12-15T01:00:00"" } },
      { ""id"": ""c"", ""status"": ""cancelled"", ""summary"": ""Gone"", ""start"": { ""dateTime"": ""2026-12-14T11:00:00"" }, ""end"": { ""dateTime"": ""2026-12-14T12:00:00"" } },
      { ""id"": ""a"", ""summary"": ""Offsite"", ""start"": { ""date"": ""2026-12-15"" }, ""end"": { ""date"": ""2026-12-16"" } } ] },
    ""h"": { ""items"": [ { ""id"": ""d"", ""summary"": ""Dentist"", ""start"": { ""dateTime"": ""2026-12-14T17:00:00"" }, ""end"": { ""dateTime"": ""2026-12-14T18:00:00"" } } ] } } }");
            // The plug-in reads its calendar server from the file this variable names.
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_SERVER", Path.Combine(folder, "server.json"));
            // The token file must exist before the fetch, or there is no signed-in key to read
            // with.
            SignInToGoogle();

            var host = new CalendarHost(typeof(GoogleCalendarLoaderPlugin), folder);
            var timeline = (GoogleCalendarTimeline)host.Timelines.Create(GoogleCalendarLoaderPlugin.TimelineTypeName, "Google");
            timeline.CalendarKey = "key1";
            // A JSON array of calendar ids. Only "w" is listed, so Home and its Dentist event stay
            // out.
            timeline.SetPropertyValue("CalendarsToShow", "[\"w\"]");
            // The 15th is in the results, so the end date is a day included in the range.
            var activities = host.Sources.GetActivityFetcher(GoogleCalendarLoaderPlugin.TimelineTypeName)
                .Enumerate(timeline, Day.ToCyveTorDate(), Day.AddDays(1).ToCyveTorDate(), "", false).ToList();

            // Night (14th 23:00 to 15th 01:00) is cut at midnight into one piece per day. Standup
            // recurs daily from the 1st, so it appears once on each day. The cancelled "Gone" is
            // absent. The label is summary plus id.
            Assert.Equal(new[]
            {
                "15 09:00-15 09:15 Standup [Work (w)]",
                "15 00:00-15 01:00 Night [Work (w)]",
                "15 00:00-16 00:00 Offsite [Work (w)]",
                "14 09:00-14 09:15 Standup [Work (w)]",
                "14 23:00-15 00:00 Night [Work (w)]",
            }, activities.Select(Text));
            // activities[1] is Night's piece on the 15th. Its description is the event
            // description, a newline, then "Location: " and the location.
            Assert.Equal("Ops" + Environment.NewLine + "Location: Lab", activities[1].GetDescription());
        }

        /// <summary>What a finished browser sign-in leaves in the plug-in's folder for the timeline's key.</summary>
        private void SignInToGoogle()
        {
            // The "-key1" suffix must equal the timeline's CalendarKey. IssuedUtc set to now with
            // expires_in 3600 keeps the token unexpired for an hour.
            File.WriteAllText(Path.Combine(folder, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-key1"),
                "{\"access_token\":\"t\",\"token_type\":\"Bearer\",\"expires_in\":3600,\"refresh_token\":\"r\",\"IssuedUtc\":\"" + DateTime.UtcNow.ToString("o") + "\"}");
        }

        [Fact]
        public void GoogleWizardEditingATimelineShowsAFailedCalendarLoadAsItsError()
        {
            // The calendar server cannot be reached: its file is missing.
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_SERVER", Path.Combine(folder, "missing.json"));
            SignInToGoogle();
            var host = new CalendarHost(typeof(GoogleCalendarLoaderPlugin), folder);
            var timeline = (GoogleCalendarTimeline)host.Timelines.Create(GoogleCalendarLoaderPlugin.TimelineTypeName, "Google");
            timeline.CalendarKey = "key1";
            var wizard = host.GetInstance<AddGoogleCalendarTimelineViewModel>();
            // State must be set before OnViewLoaded, which reads the timeline from it.
            wizard.State = new TimelineEditorWizardState { Timeline = timeline };

            wizard.OnViewLoaded(false);

            // The load failure is kept in Error with its own type rather than thrown out of
            // OnViewLoaded.
            Assert.IsType<FileNotFoundException>(wizard.Error);
        }

        [Fact]
        public void GoogleEventGivenInUtcIsPrintedInLocalTimeOutsideUtc()
        {
            // The trailing "Z" marks UTC. In Berlin in December, 22:30Z is printed as 23:30.
            File.WriteAllText(Path.Combine(folder, "server.json"), @"{ ""colors"": { ""calendar"": { ""1"": { ""background"": ""#ac725e"" } }, ""event"": {} },
  ""calendarList"": { ""items"": [ { ""id"": ""w"", ""summary"": ""Work"", ""colorId"": ""1"" } ] },
  ""events"": { ""w"": { ""items"": [ { ""id"": ""z"", ""summary"": ""Late"", ""start"": { ""dateTime"": ""2026-12-14T22:30:00Z"" }, ""end"": { ""dateTime"": ""2026-12-14T22:45:00Z"" } } ] } } }");
            SignInToGoogle();
            // The README's Google command, in a zone that is not UTC (UTC+1 in December).
            var start = new System.Diagnostics.ProcessStartInfo("mono", $"PluginHost.exe calendar ClientPlugins.Timelines.GoogleCalendar.dll \"{folder}\" 2026-12-14 2026-12-14 CalendarKey=key1")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Only the child process gets TZ, so the result does not depend on the zone of the
            // machine running the tests.
            start.EnvironmentVariables["TZ"] = "Europe/Berlin";
            start.EnvironmentVariables["GOOGLE_CALENDAR_SERVER"] = Path.Combine(folder, "server.json");

            using (var process = System.Diagnostics.Process.Start(start))
            {
                // The output is read to the end before waiting. Waiting first could block on a
                // full redirected pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal("2026-12-14 23:30 - 23:45  Late  [Work (w)]", output.Trim());
            }
        }

        [Fact]
        public void ExchangeImporterClipsMeetingsAndStretchesOnlyAllDayEventsStartingInTheRange()
        {
            var host = new CalendarHost(typeof(ExchangeCalendarLoaderPlugin), folder);
            var timeline = host.Timelines.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, "Exchange");
            // at(-24) is midnight of the 13th, and at(24) is midnight of the 15th.
            Func<int, DateTime> at = hour => Day.AddHours(hour);
            var items = new[]
            {
                new CalendarItemType { Id = "m1", Title = "Planning", Location = "Room 4", Description = "Q1", Start = at(8), End = at(10) },
                new CalendarItemType { Id = "m2", Title = "Retro", Start = at(16), End = at(18) },
                new CalendarItemType { Id = "d1", Title = "Holiday", Start = at(0), End = at(24), IsAllDayEvent = true },
                new CalendarItemType { Id = "d0", Title = "Trip", Start = at(-24), End = at(24), IsAllDayEvent = true },
            };

            // The range is 09:00 to 17:00 on the 14th. Planning (8–10) and Retro (16–18) are
            // clipped to it. Holiday is fitted to the whole range. Trip, which began on the 13th,
            // is dropped.
            var activities = ExchangeCalendarImporter.GetEvents(items, "ann",
                () => host.Timelines.Create<Group>(timeline), () => host.Timelines.Create<Activity>(timeline), at(9), at(17));

            Assert.Equal(new[]
            {
                "14 09:00-14 10:00 Planning [Room 4] (Q1) [Microsoft Exchange]",
                "14 16:00-14 17:00 Retro [Microsoft Exchange]",
                "14 09:00-14 17:00 Holiday [Microsoft Exchange]",
            }, activities.Select(Text));
            Assert.All(activities, a => Assert.IsType<SingleGroupActivity>(a));
            // Meetings are locatable and all-day events are not.
            Assert.Equal(new[] { true, true, false }, activities.Select(a => a.GetLocatable()));
            Assert.Equal("m1", activities[0].GetSourceId());
            // The username passed to GetEvents is kept on each activity under "ExchangeUsername".
            Assert.Equal("ann", activities[0].GetAdditionalData("ExchangeUsername"));
            Assert.NotEmpty(activities[0].GetGroup().GetImage());
        }

        private static Outlook.Application OutlookWith(params Outlook.AppointmentItem[] appointments)
        {
            // The session has a "Work" category with Outlook colour 4 and one mailbox holding a
            // Calendar folder with the appointments.
            var session = new Outlook.NameSpace();
            session.Categories.Add(new Outlook.Category { Name = "Work", Color = 4 });
            var mailbox = new Outlook.MAPIFolder { Name = "Mailbox", EntryID = "m" };
            // Folders given DefaultItemType = 1 are the ones the folder list reports.
            var calendar = new Outlook.MAPIFolder { Name = "Calendar", EntryID = "c", DefaultItemType = 1 };
            calendar.Items.AddRange(appointments);
            mailbox.Folders.Add(calendar);
            session.Folders.Add(mailbox);
            return new Outlook.Application(session);
        }

        [Fact]
        public void OutlookImporterGroupsByCategoryAndKeepsAllDayEventsToTheirOwnDay()
        {
            var host = new CalendarHost(typeof(OutlookCalendarLoaderPlugin), folder);
            var timeline = host.Timelines.Create(OutlookCalendarLoaderPlugin.SourceTypeName, "Outlook");
            var outlook = OutlookWith(
                new Outlook.AppointmentItem { Subject = "Review", Location = "Lab", Categories = "Work, Travel", EntryID = "1", Body = "notes", Start = Day.AddHours(-1), End = Day.AddHours(2) },
                new Outlook.AppointmentItem { Subject = "Lunch", EntryID = "2", Start = Day.AddHours(12), End = Day.AddHours(13) },
                new Outlook.AppointmentItem { Subject = "Ended", EntryID = "3", Start = Day.AddHours(-2), End = Day },
                new Outlook.AppointmentItem { Subject = "Yesterday", EntryID = "4", AllDayEvent = true, Start = Day.AddDays(-1), End = Day },
                new Outlook.AppointmentItem { Subject = "Today", EntryID = "5", AllDayEvent = true, Start = Day, End = Day.AddDays(1) });
            var calendars = new List<OutlookCalendar> { new OutlookCalendar { Name = "Calendar", OutlookCalendarId = "c", Color = 5 } };

            // The true argument groups by category. Review is grouped by its first category, Work;
            // Lunch has none and falls back to its calendar's group.
            var activities = OutlookCalendarImporter.GetEvents(outlook, calendars, true,
                () => host.Timelines.Create<Group>(timeline), () => host.Timelines.Create<Activity>(timeline), Day, Day.AddDays(1));

            // Ended and Yesterday end exactly at the range start and are dropped. Review
            // (23:00–02:00) is clipped to start at 00:00. Today's all-day event keeps its own full
            // day.
            Assert.Equal(new[]
            {
                "14 00:00-14 02:00 Review (Lab) [Work]",
                "14 00:00-15 00:00 Today [Calendar]",
                "14 12:00-14 13:00 Lunch [Calendar]",
            }, activities.Select(Text));
            // A category colour goes through MapOutlookColorToColor, while a calendar's Color (5)
            // is used as it stands.
            Assert.Equal(OutlookGroups.MapOutlookColorToColor(4), activities[0].GetGroup().GetColor());
            Assert.Equal(5, activities[2].GetGroup().GetColor());
            // An all-day activity is not merged with a neighbouring activity of the same kind.
            Assert.False(activities[1].GetCanMergeWithSame());
            Assert.Equal("notes", activities[0].GetDescription());
        }

        [Fact]
        public void OutlookImporterGroupsBySubjectIgnoringCaseWhenCategoriesAreOff()
        {
            var outlook = OutlookWith(
                new Outlook.AppointmentItem { Subject = "Standup", Categories = "Work", Start = Day.AddHours(9), End = Day.AddHours(10) },
                new Outlook.AppointmentItem { Subject = "standup", Start = Day.AddHours(11), End = Day.AddHours(12) });

            // With categories off, subjects differing only in case share one group, labelled with
            // the first one's spelling.
            var activities = OutlookCalendarImporter.GetEvents(outlook, new List<OutlookCalendar> { new OutlookCalendar { Name = "Calendar" } }, false,
                () => new Group(), () => new SingleGroupActivity(), Day, Day.AddDays(1));

            Assert.Same(activities[0].GetGroup(), activities[1].GetGroup());
            Assert.Equal("Standup", activities[1].GetGroup().GetLabel());
        }

        [Fact]
        public void OutlookFolderListFindsCalendarsBelowCalendarsButSkipsDeepOtherFolders()
        {
            var outlook = OutlookWith();
            var mailbox = outlook.Session.Folders[0];
            mailbox.Folders[0].Folders.Add(new Outlook.MAPIFolder { Name = "Team", EntryID = "t", DefaultItemType = 1 });
            var archive = new Outlook.MAPIFolder { Name = "Archive", EntryID = "a" };
            var old = new Outlook.MAPIFolder { Name = "Old", EntryID = "o" };
            old.Folders.Add(new Outlook.MAPIFolder { Name = "Hidden", EntryID = "h", DefaultItemType = 1 });
            archive.Folders.Add(new Outlook.MAPIFolder { Name = "2025", EntryID = "y", DefaultItemType = 1 });
            archive.Folders.Add(old);
            mailbox.Folders.Add(archive);

            var folders = OutlookCalendarImporter.GetAllCalendarFolders(outlook);

            // Paths join folder names with a backslash. Team, though a level deeper, is found
            // below a calendar. Archive\2025 is found. Hidden, below the non-calendar Archive\Old,
            // is skipped.
            Assert.Equal(new[] { @"Mailbox\Calendar=c", @"Mailbox\Calendar\Team=t", @"Mailbox\Archive\2025=y" }, folders.Select(f => f.Name + "=" + f.Id));
        }

        [Fact]
        public void DayViewLoaderReportsATimelineItCannotReadWithNoResultAndItsError()
        {
            // Outlook cannot be reached here (no running Outlook, and no COM under Mono).
            var host = new CalendarHost(typeof(OutlookCalendarLoaderPlugin), folder);
            var timeline = (OutlookCalendarTimeline)host.Timelines.Create(OutlookCalendarLoaderPlugin.SourceTypeName, "Outlook");
            timeline.OutlookCalendars = new List<OutlookCalendar> { new OutlookCalendar { Name = "Calendar" } };
            var reported = new List<Tuple<Dictionary<Timeline, DayViewLoadResult>, Exception>>();
            var done = new ManualResetEventSlim();

            host.Sources.GetLoader(OutlookCalendarLoaderPlugin.SourceTypeName).BeginLoad(new Dictionary<Timeline, object> { { timeline, null } }, Day, Day.AddDays(1),
                (results, error) => { reported.Add(Tuple.Create(results, error)); done.Set(); });

            // The callback may arrive on another thread. The timeout makes the test fail rather
            // than hang.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            // Exactly one report, in which the unreadable timeline maps to null and the error is
            // passed alongside.
            Assert.Null(Assert.Single(reported).Item1[timeline]);
            Assert.NotNull(reported[0].Item2);
        }
    }
}
