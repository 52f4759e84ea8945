-- The old database's archives (OldDatabase.GetRootArchives): the documents at the top of the
-- archive tree that the files import takes (as ImportFilesAction selects a level), with their guid,
-- name and id.
SELECT a.ObjID, IsNull(LTRIM(RTRIM(dm.DocName)), '') DocName, a.DocID
FROM archivestruct a
	JOIN DocMainParams dm ON a.DocID = dm.DocID
WHERE IsNull(a.ParentID, 0) = 0 AND a.DocID > 0 AND a.ObjectClass NOT IN (700, 900, 0) AND a.InUse = 0 AND a.Deleted = 0
ORDER BY dm.DocName
