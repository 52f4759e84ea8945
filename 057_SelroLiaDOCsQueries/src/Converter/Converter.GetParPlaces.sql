-- The groups of an old reference, given its ParTableID (ImportRefrenceAction.ImportGroups): the
-- reference's table and every table under it by MasterTableID, parents before children. The first
-- six columns are read by position, the others by name. MasterGroupID is the nearest table above
-- that is a group of its own (dbo.GetTableMaster, which the caller creates first); LinkedGroup the
-- table a link's SlaveID field points to; MasterGuid the ObjID of the table above; revertCaption
-- the caption of a link's reverse link (dbo.fn_FindRevertLink). The flags given as 0 leave the
-- caller's own rules to decide (tables take classes; the documents reference its desktop,
-- signatures and access check).
DECLARE @PartableID int;
SET @PartableID = {0};

WITH tree (ParTableID, level) AS (
	SELECT ParTableID, 0 FROM ParPlaces WHERE ParTableID = @PartableID
	UNION ALL
	SELECT pp.ParTableID, t.level + 1 FROM ParPlaces pp JOIN tree t ON pp.MasterTableID = t.ParTableID
	WHERE pp.ParTableID <> t.ParTableID
)
SELECT pp.ObjID groupGuid, pp.ParTableID GroupID,
	CASE WHEN t.level = 0 THEN 0 ELSE IsNull(dbo.GetTableMaster(pp.ParTableID, 0), 0) END MasterGroupID,
	pp.TableType GroupType, IsNull(dbo.GetBracketOFF(pp.TableName), '') SourceName, IsNull(pp.TableCaption, '') caption,
	(SELECT TOP 1 Lpar.ParTableID FROM ParametersList pl JOIN ParametersList Lpar ON Lpar.ParID = pl.LinkedParID
		WHERE pl.ParTableID = pp.ParTableID AND pl.ParFieldName = 'SlaveID') LinkedGroup,
	(SELECT m.ObjID FROM ParPlaces m WHERE m.ParTableID = pp.MasterTableID) MasterGuid,
	(SELECT r.TableCaption FROM ParPlaces r WHERE pp.TableType IN (34,35,36)
		AND r.ParTableID = dbo.fn_FindRevertLink(pp.ParTableID)) revertCaption,
	1 IsVisible, 0 SupportsNodeType, 0 SupportsDesktop, 0 DirectAccess, 0 SupportsSignaturesList
FROM tree t
	JOIN ParPlaces pp ON pp.ParTableID = t.ParTableID
ORDER BY t.level, pp.ParTableID
