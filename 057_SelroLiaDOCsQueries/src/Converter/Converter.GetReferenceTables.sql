-- The tables of an old reference (ComareRefrence.PrepareQueries), given the reference's ObjID: the
-- reference's own table first, then the one-to-one tables kept under it (TableType 1, 2, 4, 14,
-- 110), which the caller joins on their MasterTableID. The columns are those of
-- OldDatabase.GetOldGroup, with the table type as stored.
DECLARE @PartableID int;
SELECT @PartableID = ParTableID FROM ParPlaces WHERE ObjID = '{0}';

SELECT rt.ParTableID, dbo.GetBracketON(rt.TableName) TableName, IsNull(rt.KeyField, '') KeyField,
	IsNull(rt.MasterField, '') MasterField, rt.TableType, rt.ObjID, IsNull(rt.MasterTableID, 0) MasterTableID,
	(SELECT COUNT(ParTableID) FROM ParPlaces WHERE TableType IN (32,21,41,5,13,330,331,33,34,35,36,37,38,39,7)
		AND MasterTableID = rt.ParTableID) hasmanygroups,
	(SELECT COUNT(ParID) FROM dbo.ParametersList Pl WHERE Pl.ParTableID = rt.ParTableID AND Pl.ParFieldName = 'ParentID') hasparent,
	IsNull(rt.TableCaption, '') caption,
	IsNull((SELECT name FROM sys.all_columns col WHERE col.object_id = OBJECT_ID(rt.TableName)
		AND col.name = dbo.GetTableGUIDfield(rt.TableName)), '') GuidFieldName
FROM ParPlaces rt
WHERE rt.ParTableID = @PartableID OR (rt.MasterTableID = @PartableID AND rt.TableType IN (1,2,4,14,110))
ORDER BY CASE WHEN rt.ParTableID = @PartableID THEN 0 ELSE 1 END, rt.ParTableID
