create table [{tablePrefix}Category] (CategoryId integer not null primary key, Name text, UpdatedUtcTime text not null, Timestamp text not null, Other text);
create table [{tablePrefix}CategoryGroup] (CategoryGroupId text not null primary key, ReportGroupType integer not null, GroupKeyHash text not null, SchemaName text,
    GroupKey text, CategoryId integer not null, UpdatedUtcTime text not null, Timestamp text not null, Other text);
