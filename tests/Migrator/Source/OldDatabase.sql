-- The old database schema (SQL Server Compact, as SQLite DDL) the source reader reads.
CREATE TABLE DatabaseSettings ([Key] nvarchar(100) PRIMARY KEY, Value ntext);              -- Value: JSON SourceDatabaseSettings
CREATE TABLE Timeline (
  Id int PRIMARY KEY, CategoryField nvarchar(200), Name nvarchar(200), Description ntext, Premade bit, Intervals ntext,
  UseRecordingTags bit, ReadOnly bit, Active bit, HideFully bit, RecentSearches ntext, FlatFolderExpanded bit,
  CategoryValue nvarchar(200), WeekStart int, PauseWhenScreenLocked bit, KeepDataForWeeks int, IsDefaultTimeline bit,
  CcId nvarchar(100), IsTagUserTimeline bit, IsTagUserStatisticsTimeline bit, WritebackTagStatisticsType int,
  WritebackTagStatisticsList ntext, WritebackEventsFolderNames ntext, LastModifiedAt datetime, LastModifiedComputerName nvarchar(200),
  InitialSearchString nvarchar(400), InitialSearchIsValid bit, BonsaiBlobStoreCleanedRevisionLimit bigint, SyncDatabase nvarchar(200), SyncMode int);
CREATE TABLE GroupList (Id int PRIMARY KEY, TimelineId int, SyncId nvarchar(100), GroupIds ntext, GroupListIds ntext);
CREATE TABLE Folder (Id int PRIMARY KEY, TimelineId int, FolderKey nvarchar(200), ParentFolderKey nvarchar(200), Name nvarchar(200), GroupListFlag int, GroupListId int NULL);
CREATE TABLE [Group] (Id int PRIMARY KEY, GroupKey nvarchar(200), Name nvarchar(200), Description ntext);
CREATE TABLE GroupAspects (GroupKey nvarchar(200), TagKey nvarchar(200), Colors ntext, Tag1 nvarchar(200), Tag2 nvarchar(200), Tag3 nvarchar(200));
CREATE TABLE TopAspects (TagKey nvarchar(200), Colors ntext, Tag1 nvarchar(200), Tag2 nvarchar(200), Tag3 nvarchar(200));
CREATE TABLE Measurement (Id int PRIMARY KEY, TimelineId int, StartTime datetime, EndTime datetime, RawEndTime datetime,
  StartTimeZoneOffset int, EndTimeZoneOffset int, GroupListId int NULL, ModificationIndex bigint);
CREATE TABLE GroupStatisticsGroup (GroupKey nvarchar(200), ParentGroupKey nvarchar(200) NULL, TreeLevel int);
CREATE TABLE _Statistics (Name nvarchar(200), GroupIds ntext, FilterKeys ntext, FilterExcludedKeys ntext, Timespans ntext, Description ntext,
  Colors ntext, Grouping int, SortOrder int, HideAllFilters bit, DayFirst bit, PremadeStatus int NULL, HighlightWhatsHappening bit, Backwards bit);
CREATE TABLE _statisticsGroup (Name nvarchar(200), PremadeFolder nvarchar(200) NULL, [Statistics] ntext);
CREATE TABLE TimeSheet (ID int PRIMARY KEY, [Key] nvarchar(200), Parameters ntext, LastAccess datetime, LegacyIsStarredData ntext, IsStarred bit,
  MiscSettings ntext, QuickSearchesBrowserPageSettings ntext, SummaryBrowserPageSettings ntext, TimesheetsTabIndex int, IsActive bit, LockGroupsAndTags bit);
CREATE TABLE TagShortcut (GroupKey nvarchar(200), TagKeys ntext, LegacyTagNames ntext, Colors ntext, LastUsedTime datetime);
CREATE TABLE TagBrowserStates ([Key] nvarchar(100), [Value] ntext);
CREATE TABLE ApplicationState ([Key] nvarchar(100), [Value] ntext);
CREATE TABLE Settings (Name nvarchar(200), Value ntext);
CREATE TABLE TagSourceInstanceDocuments (Guid uniqueidentifier, RevisionNumber bigint, RevisionDate datetime, DataSize bigint, DataCompressed image);
CREATE TABLE TagSourceInstanceCacheDocuments (Guid uniqueidentifier, OwnerInstanceGuid uniqueidentifier, RevisionNumber bigint, RevisionDate datetime, DataSize bigint, DataCompressed image);
CREATE TABLE Server (Id int PRIMARY KEY, ServerName nvarchar(200) NOT NULL, ServerUrl nvarchar(400) NOT NULL, ServerUser nvarchar(200) NULL, ServerPassword nvarchar(200) NULL);
CREATE TABLE ServerDocuments (Guid uniqueidentifier, HashKey nvarchar(200) NULL, InsertServerDate datetime, RevisionNumber bigint, RevisionDate datetime, DataSize bigint, DataCompressed image);
CREATE TABLE TimelineShare (Guid uniqueidentifier, SharedFromDate datetime, SharedFromUserGuid uniqueidentifier, SharedToDate datetime NULL,
  SharedToUserGuid uniqueidentifier, InsertServerDate datetime, UpdateServerDate datetime NULL, ConfirmServerDate datetime NULL, State int, Data ntext NULL);
CREATE TABLE FreshBooksDailyTimeEntryPerProjectDocuments (Guid uniqueidentifier, RevisionNumber bigint, RevisionDate datetime, DataSize bigint, DataCompressed image);
CREATE TABLE Sequence (Name nvarchar(200), [Value] bigint);

-- A small old database: two timelines with folders, groups, group lists and activities, and the settings rows.
INSERT INTO DatabaseSettings VALUES ('DatabaseSettings', '{"DatabaseId":"db-1","InstanceName":null,"IsDefaultInstanceName":null,"DatabasePath":"C:\\Data\\old.sdf","IsServerDatabase":false,"DatabaseName":"old"}');
INSERT INTO Timeline (Id, CategoryField, Name, Description, Premade, Active, WeekStart, KeepDataForWeeks, IsDefaultTimeline, LastModifiedAt, SyncMode)
  VALUES (1, 'cat-work', 'Work', 'Work timeline', 0, 1, 1, 52, 1, '2020-01-06 09:00:00', 2),
         (2, 'cat-home', 'Home', NULL, 1, 0, 0, 0, 0, NULL, 0);
INSERT INTO GroupList VALUES (10, 1, 'sync-10', '100,101', '11'), (11, 1, 'sync-11', '102', NULL);
INSERT INTO Folder VALUES (20, 1, 'f-root', NULL, 'Root', 0, NULL), (21, 1, 'f-child', 'f-root', 'Child', 1, 10), (22, 2, 'f-home', NULL, 'Home', 0, NULL);
INSERT INTO [Group] VALUES (100, 'g-a', 'Alpha', 'first'), (101, 'g-b', 'Beta', NULL), (102, 'g-c', 'Gamma', NULL);
INSERT INTO GroupAspects VALUES ('g-a', 'tag-a1', '255', 'x', NULL, NULL), ('g-a', 'tag-a2', '255', NULL, NULL, NULL), ('g-b', 'tag-b', NULL, NULL, NULL, NULL);
INSERT INTO TopAspects VALUES ('tag-top', '7', 't1', 't2', 't3');
INSERT INTO Measurement VALUES
  (1000, 1, '2020-01-06 09:00:00', '2020-01-06 10:00:00', '2020-01-06 10:00:00', 60, 60, 10, 5),
  (1001, 1, '2020-01-06 10:00:00', '2020-01-06 11:30:00', '2020-01-06 11:30:00', 60, 120, NULL, 6),
  (1002, 1, '2020-01-07 08:00:00', '9999-12-31', NULL, 60, 60, 11, 7),
  (1003, 2, '2020-01-08 08:00:00', '2020-01-08 09:00:00', '2020-01-08 09:00:00', 0, 0, NULL, 8);
INSERT INTO GroupStatisticsGroup VALUES ('g-a', NULL, 0), ('g-b', 'g-a', 1);
INSERT INTO _Statistics (Name, GroupIds, Grouping, SortOrder, HideAllFilters, DayFirst, PremadeStatus, HighlightWhatsHappening, Backwards)
  VALUES ('Mine', '100,101', 2, 1, 0, 1, NULL, 0, 1), ('Premade', NULL, 0, 0, 0, 0, 3, 0, 0);
INSERT INTO _statisticsGroup VALUES ('My group', NULL, 'Mine'), ('Shipped', 'premade', 'Premade');
INSERT INTO TimeSheet VALUES (2, 'ts-b', NULL, NULL, NULL, 0, NULL, NULL, NULL, 0, 0, 0),
  (1, 'ts-a', '{"Description":"weekly","DateRangeViewSave":{"DateRangeType":1,"Since":3,"To":4},"TimelinesViewSave":{"IncludeAllTimelines":true,"Timelines":["1"]},"FormulaViewSave":{"SelectedDateFormula":["f"]},"DataSelection":{"GroupBy":2},"OrderByDescending":true}',
   '2020-02-01 12:00:00', NULL, 1, NULL, NULL, NULL, 3, 1, 0);
INSERT INTO TagShortcut VALUES ('k', 'tag-a1,tag-b', NULL, NULL, '2020-03-01 08:00:00');
INSERT INTO TagBrowserStates VALUES ('PinnedTags', '{"PinnedTags":[{"TagKey":"tag-a1"},{"TagKey":"tag-b"}]}');
INSERT INTO ApplicationState VALUES ('LastActiveTagController', '{"Mode":"Stopwatch"}'), ('LastStopwatchTag', '{"Tags":["tag-a1"],"Notes":"n"}'),
  ('LastTimerDurations', '{"DurationList":[{"Key":"tag-b","Value":"00:25:00"}]}');
INSERT INTO Settings VALUES ('timetracker.tags.last_pomodoro_tag_state', '{"WorkTag":{"Tags":["tag-a1"],"Notes":"w"},"BreakTag":null}'),
  ('timesheets.client.recentSearches', '{"Searches":["alpha"]}'), ('timesheets.client.quickBooksExportSettings', '{"AccountYear":2020,"ClientId":"qb-1","PunchInTimeHour":8}');
INSERT INTO TagSourceInstanceDocuments VALUES ('6f1c1f0e-0000-4000-8000-000000000001', 3, '2020-04-01 00:00:00', 77,
  X'AB56F27451B232D75172A9CC4BCCCD4C0EA92C4855B2520A494C774C492C28492D52824BB924962402A5AA6394126394AC0C6B8132C1A925259979E9C520E15AA55A00');
INSERT INTO TagSourceInstanceCacheDocuments VALUES ('6f1c1f0e-0000-4000-8000-000000000002', '6f1c1f0e-0000-4000-8000-000000000001', 3, '2020-04-01 00:00:00', 94,
  X'AB560A494C0FCE2F2D4A4EF5CC2B2E49CC03D2294A56E63A4A9E25A9B9C54A56D1D520152086524962BA6EA2A1920E9891A414ABA3E4975F920A9452CA3354AA05725D2AF3127333935D124B128182294AB500');
INSERT INTO Server VALUES (1, 'Main', 'http://127.0.0.1:5080', 'user', NULL);
INSERT INTO Sequence VALUES ('SettingsCount', 42), ('MigratedSettingsCount', 5);
