drop table if exists [{tablePrefix}GroupHour];
drop table if exists [{tablePrefix}Activity];
