create table Document (
    Id text not null,
    DocumentType text not null,
    IndexValue text null,
    Owner text null,
    UpdatedUtcTime datetime not null,
    Timestamp text not null,
    Content text not null,
    primary key (DocumentType, Id)
);
