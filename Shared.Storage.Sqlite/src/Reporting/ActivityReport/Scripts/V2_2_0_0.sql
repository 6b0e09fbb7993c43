create index [{tablePrefix}CommonGroup_UpperKey] on [{tablePrefix}CommonGroup] (ReportGroupType, UpperKey);
create index [{tablePrefix}CommonGroupList_UpperKey] on [{tablePrefix}CommonGroupList] (ReportGroupType, UpperKey);
