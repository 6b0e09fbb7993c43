create table [{tablePrefix}Activity] (ReportId integer not null, ActivityId integer not null, Name text, GroupId integer, GroupListId integer,
    StartLocalTime text not null, StartUtcTime text not null, EndLocalTime text not null, EndUtcTime text not null, Other text, primary key (ReportId, ActivityId));
