-- Indexes the import's reads of the old database lean on (PrepareImportBaseStructures, before the
-- actions run): the fields of a table, the children of an archive folder, the fragments of a file.
-- Each is made once, where its table exists.
IF OBJECT_ID(N'dbo.ParametersList') IS NOT NULL
	AND NOT EXISTS (SELECT * FROM sys.indexes WHERE name = N'IX_Converter_ParametersList_ParTableID')
	CREATE INDEX IX_Converter_ParametersList_ParTableID ON dbo.ParametersList (ParTableID);
IF OBJECT_ID(N'dbo.ArchivestructBase') IS NOT NULL
	AND NOT EXISTS (SELECT * FROM sys.indexes WHERE name = N'IX_Converter_ArchivestructBase_ParentID')
	CREATE INDEX IX_Converter_ArchivestructBase_ParentID ON dbo.ArchivestructBase (ParentID);
IF OBJECT_ID(N'dbo.DocFragments') IS NOT NULL
	AND NOT EXISTS (SELECT * FROM sys.indexes WHERE name = N'IX_Converter_DocFragments_DocIDBase')
	CREATE INDEX IX_Converter_DocFragments_DocIDBase ON dbo.DocFragments (DocIDBase);
