-- The number of rows Converter.Fragments.ReadFragments gives (ImportLegacyFragmentsAction).
SELECT COUNT(*)
FROM DocFragments df
	JOIN archivestruct m ON m.DocFileID = df.DocIDBase
	JOIN archivestruct s ON s.DocID = df.DocID
WHERE m.DocID > 0 AND s.DocID > 0
