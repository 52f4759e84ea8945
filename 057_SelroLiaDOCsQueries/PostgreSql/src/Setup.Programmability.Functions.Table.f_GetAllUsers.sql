-- A group (or user) and everything below it in the Users reference hierarchy, deleted ones left out.
CREATE OR REPLACE FUNCTION dbo.f_GetAllUsers(groupId integer)
RETURNS TABLE(value integer)
AS $$
BEGIN
	RETURN QUERY
	WITH RECURSIVE tree(id) AS (
		SELECT groupId
		UNION
		SELECT h."s_ObjectID"
		FROM dbo."UsersHierarchy" h
		JOIN tree ON h."s_ParentID" = tree.id
		JOIN dbo."Users" u ON u."s_ObjectID" = h."s_ObjectID" AND COALESCE(u."s_Deleted"::int, 0) = 0
	)
	SELECT tree.id FROM tree;
END
$$ LANGUAGE plpgsql STABLE;
