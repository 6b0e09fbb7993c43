create index IX_Document_Key on Document (DocumentType, [Key]);
