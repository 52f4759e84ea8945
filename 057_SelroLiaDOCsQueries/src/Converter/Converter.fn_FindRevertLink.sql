-- The reverse of a link table (OldDatabase.FindRevertLink): the other link (TableType 34, 35, 36)
-- kept under the table this link's SlaveID field points to, whose own SlaveID points back to the
-- table this link is kept under; 0 when there is none.
CREATE FUNCTION [dbo].[fn_FindRevertLink] (@LinkID int)
RETURNS int AS
BEGIN
	DECLARE @MasterID int;
	DECLARE @SlaveID int;
	DECLARE @RevertID int;

	SELECT @MasterID = pp.MasterTableID, @SlaveID = Lpar.ParTableID
	FROM ParPlaces pp
		JOIN ParametersList pl ON pl.ParTableID = pp.ParTableID AND pl.ParFieldName = 'SlaveID'
		JOIN ParametersList Lpar ON Lpar.ParID = pl.LinkedParID
	WHERE pp.ParTableID = @LinkID;

	SELECT TOP 1 @RevertID = pp.ParTableID
	FROM ParPlaces pp
		JOIN ParametersList pl ON pl.ParTableID = pp.ParTableID AND pl.ParFieldName = 'SlaveID'
		JOIN ParametersList Lpar ON Lpar.ParID = pl.LinkedParID
	WHERE pp.TableType IN (34,35,36) AND pp.ParTableID <> @LinkID
		AND pp.MasterTableID = @SlaveID AND Lpar.ParTableID = @MasterID
	ORDER BY pp.ParTableID;

	RETURN IsNull(@RevertID, 0);
END
