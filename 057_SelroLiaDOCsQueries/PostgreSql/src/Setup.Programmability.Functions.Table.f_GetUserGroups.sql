-- The user (or group) itself and every group above it in the Users reference hierarchy (UsersHierarchy
-- s_ObjectID -> s_ParentID), deleted groups left out; 0 stands for "everybody". Column "value", as
-- AccessRightsCommonQueries joins it.
CREATE OR REPLACE FUNCTION dbo.f_GetUserGroups(userId integer)
RETURNS TABLE(value integer)
AS $$
BEGIN
	RETURN QUERY
	WITH RECURSIVE tree(id) AS (
		SELECT userId
		UNION
		SELECT h."s_ParentID"
		FROM dbo."UsersHierarchy" h
		JOIN tree ON h."s_ObjectID" = tree.id
		JOIN dbo."Users" u ON u."s_ObjectID" = h."s_ParentID" AND COALESCE(u."s_Deleted"::int, 0) = 0
	)
	SELECT 0 UNION SELECT tree.id FROM tree;
END
$$ LANGUAGE plpgsql STABLE;
