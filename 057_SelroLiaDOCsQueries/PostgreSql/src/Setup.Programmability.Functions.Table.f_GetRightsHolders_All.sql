-- The users and groups that hold any access rule of a reference (its own rules, its objects' and stages').
CREATE OR REPLACE FUNCTION dbo.f_GetRightsHolders_All(referenceId integer)
RETURNS TABLE("UserID" integer)
AS $$
	SELECT DISTINCT ar."UserID" FROM dbo."xAccessRights" ar WHERE ar."ReferenceID" = referenceId
$$ LANGUAGE sql STABLE;
