-- The users and groups that hold access rules on an object of a reference, with the access group of each.
CREATE OR REPLACE FUNCTION dbo.f_GetAccessObjectUsersAndGroups(referenceId integer, objectId integer)
RETURNS TABLE("UserID" integer, "AccessGroupID" integer)
AS $$
	SELECT DISTINCT ar."UserID", ar."AccessGroupID"
	FROM dbo."xAccessRights" ar
	WHERE ar."ReferenceID" = referenceId AND ar."ObjectID" = objectId
$$ LANGUAGE sql STABLE;
