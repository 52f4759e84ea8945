-- The users below a group (f_GetAllUsers) whose class is the disconnected-user class or derived from it.
CREATE OR REPLACE FUNCTION dbo.f_GetInactiveUsers(groupId integer)
RETURNS TABLE(value integer)
AS $$
BEGIN
	RETURN QUERY
	SELECT a.value FROM dbo.f_GetAllUsers(groupId) a
	EXCEPT
	SELECT a.value FROM dbo.f_GetActiveUsers(groupId) a;
END
$$ LANGUAGE plpgsql STABLE;
