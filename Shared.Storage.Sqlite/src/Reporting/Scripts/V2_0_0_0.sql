create table [{tablePrefix}Timeline] (ReportId integer not null primary key, TimelineKey text, PublishKey text, Name text, SchemaName text, SchemaVersion text,
    BaseSchemaName text, BaseSchemaVersion text, OwnerId integer, EnvironmentId text, Other text);
create table [{tablePrefix}Folder] (ReportId integer not null, FolderId integer not null, Key text, Name text, Color text, SourceId text,
    CurrentChangeSequence integer not null, CurrentChangeRandomValue integer not null, Other text, primary key (ReportId, FolderId));
create table [{tablePrefix}Group] (ReportId integer not null, GroupId integer not null, ReportGroupType integer not null, KeyHash text not null, Key text, Name text,
    Color text, Icon16 blob, Icon32 blob, FolderId integer, GroupType text, IsBillable integer, CommonId integer, SourceId text,
    CurrentChangeSequence integer not null, CurrentChangeRandomValue integer not null, Other text, primary key (ReportId, GroupId));
create index [{tablePrefix}Group_KeyHash] on [{tablePrefix}Group] (ReportId, KeyHash);
create index [{tablePrefix}Group_FolderId] on [{tablePrefix}Group] (ReportId, FolderId);
create table [{tablePrefix}GroupList] (ReportId integer not null, GroupListId integer not null, ReportGroupType integer not null, KeyHash text not null, Key text,
    Name text, Color text, IsBillable integer, CommonId integer, SourceId text, CurrentChangeSequence integer not null, CurrentChangeRandomValue integer not null,
    Other text, primary key (ReportId, GroupListId));
create index [{tablePrefix}GroupList_KeyHash] on [{tablePrefix}GroupList] (ReportId, KeyHash);
create table [{tablePrefix}GroupListItem] (ReportId integer not null, GroupListId integer not null, GroupId integer not null, DisplayOrder integer not null,
    primary key (ReportId, GroupListId, GroupId));
create index [{tablePrefix}GroupListItem_GroupId] on [{tablePrefix}GroupListItem] (ReportId, GroupId);
