-- The user (or group) itself and every group above it in the Users reference hierarchy (UsersHierarchy
-- ObjectId -> ParentId), deleted groups left out; 0 stands for "everybody". Column "value", as
-- AccessRightsCommonQueries joins it.
CREATE OR REPLACE FUNCTION dbo.f_GetUserGroups(userId integer)
RETURNS TABLE(value integer)
AS $$
BEGIN
	RETURN QUERY
	WITH RECURSIVE tree(id) AS (
		SELECT userId
		UNION
		SELECT h."ParentId"
		FROM dbo."UsersHierarchy" h
		JOIN tree ON h."ObjectId" = tree.id
		JOIN dbo."Users" u ON u."Id" = h."ParentId" AND u."IsDeleted" = 0 AND h."Deleted" = 0
	)
	SELECT 0 UNION SELECT tree.id FROM tree;
END
$$ LANGUAGE plpgsql STABLE;
