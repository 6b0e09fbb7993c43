create table [{tablePrefix}GroupHour] (ReportId integer not null, Hour text not null, GroupId integer not null, Seconds integer not null, primary key (ReportId, Hour, GroupId));
