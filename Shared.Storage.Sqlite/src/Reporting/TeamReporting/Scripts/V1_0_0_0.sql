create table [{tablePrefix}Team] (TeamId integer not null primary key, Name text, Members text, UpdatedUtcTime text not null, Timestamp text not null, Other text);
