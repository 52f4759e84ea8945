-- The groups above a user (or group) in the Users reference hierarchy, without the user itself.
CREATE OR REPLACE FUNCTION dbo.f_GetUserGroupsOnly(userId integer)
RETURNS TABLE(value integer)
AS $$
BEGIN
	RETURN QUERY
	SELECT g.value FROM dbo.f_GetUserGroups(userId) g WHERE g.value <> userId AND g.value <> 0;
END
$$ LANGUAGE plpgsql STABLE;
