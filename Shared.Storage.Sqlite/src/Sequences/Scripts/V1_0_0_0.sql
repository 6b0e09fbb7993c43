create table if not exists Sequences (
    [name] text not null primary key,
    [value] integer not null
);
