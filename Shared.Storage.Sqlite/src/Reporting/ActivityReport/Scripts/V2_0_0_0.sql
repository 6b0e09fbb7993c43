create table [{tablePrefix}CommonGroup] (CommonId integer not null primary key, ReportGroupType integer not null, KeyHash text not null, GroupType text, Key text,
    Name text, Color text, Icon16 blob, Icon32 blob, IsBillable integer);
create unique index [{tablePrefix}CommonGroup_KeyHash] on [{tablePrefix}CommonGroup] (ReportGroupType, KeyHash);
create table [{tablePrefix}CommonGroupList] (CommonId integer not null primary key, ReportGroupType integer not null, KeyHash text not null, Key text, Name text,
    Color text, IsBillable integer);
create unique index [{tablePrefix}CommonGroupList_KeyHash] on [{tablePrefix}CommonGroupList] (ReportGroupType, KeyHash);
create table [{tablePrefix}Activity] (ReportId integer not null, ActivityId integer not null, Name text, GroupId integer, CommonGroupId integer, GroupListId integer,
    CommonGroupListId integer, IsActive integer, IsBillable integer, StartLocalTime text not null, StartUtcTime text not null, EndLocalTime text not null,
    EndUtcTime text not null, Notes text, RelatedActivityId integer, SourceId text, CurrentChangeSequence integer not null, CurrentChangeRandomValue integer not null,
    Other text, primary key (ReportId, ActivityId));
create index [{tablePrefix}Activity_GroupId] on [{tablePrefix}Activity] (ReportId, GroupId);
create index [{tablePrefix}Activity_GroupListId] on [{tablePrefix}Activity] (ReportId, GroupListId);
