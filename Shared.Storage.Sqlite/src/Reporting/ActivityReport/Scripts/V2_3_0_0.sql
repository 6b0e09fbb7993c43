alter table [{tablePrefix}Group] add column SkipColor integer not null default 0;
