-- The old database's fragments (ImportLegacyFragmentsAction): each fragment document with the
-- document whose file it is a fragment of (as the files import joins them), by the guids the files
-- import gave them, with the fragment's guid, its four indexes and its insertion context.
SELECT IsNull(df.ObjID, '00000000-0000-0000-0000-000000000000') fragment_guid, m.ObjID master_guid, s.ObjID slave_guid,
	IsNull(df.FragmentIndex1, 0) FragmentIndex1, IsNull(df.FragmentIndex2, 0) FragmentIndex2,
	IsNull(df.FragmentIndex3, 0) FragmentIndex3, IsNull(df.FragmentIndex4, 0) FragmentIndex4, df.insertContext
FROM DocFragments df
	JOIN archivestruct m ON m.DocFileID = df.DocIDBase
	JOIN archivestruct s ON s.DocID = df.DocID
WHERE m.DocID > 0 AND s.DocID > 0
