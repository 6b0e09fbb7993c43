create table EntityKeyIndex (
    ChangeLogKey text not null,
    EntityType text not null,
    EntityId integer not null,
    [Key] text null,
    LocalId integer not null,
    primary key (ChangeLogKey, EntityType, EntityId)
);
create index IX_EntityKeyIndex_Key on EntityKeyIndex (ChangeLogKey, EntityType, [Key]);
