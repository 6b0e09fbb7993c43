create index IX_Document_IndexValue on Document (DocumentType, IndexValue);
create index IX_Document_Owner on Document (DocumentType, Owner);
