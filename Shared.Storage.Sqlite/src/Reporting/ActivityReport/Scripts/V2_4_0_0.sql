create table [{tablePrefix}ActivityByHour] (ReportId integer not null, Hour text not null, ActivityId integer not null, primary key (ReportId, Hour, ActivityId));
create index [{tablePrefix}ActivityByHour_ActivityId] on [{tablePrefix}ActivityByHour] (ReportId, ActivityId);
