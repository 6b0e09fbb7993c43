create table [{tablePrefix}Timeline] (ReportId integer not null primary key, TimelineKey text, PublishKey text, Name text, Other text);
create table [{tablePrefix}Folder] (ReportId integer not null, FolderId integer not null, Name text, Other text, primary key (ReportId, FolderId));
create table [{tablePrefix}Group] (ReportId integer not null, GroupId integer not null, Key text, Name text, FolderId integer, Other text, primary key (ReportId, GroupId));
create table [{tablePrefix}GroupList] (ReportId integer not null, GroupListId integer not null, Key text, Name text, Other text, primary key (ReportId, GroupListId));
create table [{tablePrefix}GroupListItem] (ReportId integer not null, GroupListId integer not null, GroupId integer not null, DisplayOrder integer not null, primary key (ReportId, GroupListId, GroupId));
