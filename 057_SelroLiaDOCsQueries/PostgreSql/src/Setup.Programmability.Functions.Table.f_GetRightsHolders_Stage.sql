-- The users and groups that hold access rules of a stage in a reference (0: in every reference).
CREATE OR REPLACE FUNCTION dbo.f_GetRightsHolders_Stage(referenceId integer, stageId integer)
RETURNS TABLE("UserID" integer)
AS $$
	SELECT DISTINCT ar."UserID" FROM dbo."xAccessRights" ar
	WHERE ar."StageID" = stageId AND ar."ReferenceID" IN (0, referenceId)
$$ LANGUAGE sql STABLE;
