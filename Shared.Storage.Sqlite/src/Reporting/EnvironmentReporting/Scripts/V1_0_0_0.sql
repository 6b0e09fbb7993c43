create table [{tablePrefix}Environment] (EnvironmentId text not null primary key, Name text, UpdatedUtcTime text not null, Timestamp text not null, Other text);
