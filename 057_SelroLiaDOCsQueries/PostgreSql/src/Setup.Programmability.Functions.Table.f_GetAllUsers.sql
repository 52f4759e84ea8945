-- A group (or user) and everything below it in the Users reference hierarchy, deleted ones left out.
CREATE OR REPLACE FUNCTION dbo.f_GetAllUsers(groupId integer)
RETURNS TABLE(value integer)
AS $$
BEGIN
	RETURN QUERY
	WITH RECURSIVE tree(id) AS (
		SELECT groupId
		UNION
		SELECT h."ObjectId"
		FROM dbo."UsersHierarchy" h
		JOIN tree ON h."ParentId" = tree.id
		JOIN dbo."Users" u ON u."Id" = h."ObjectId" AND u."IsDeleted" = 0 AND h."Deleted" = 0
	)
	SELECT tree.id FROM tree;
END
$$ LANGUAGE plpgsql STABLE;
