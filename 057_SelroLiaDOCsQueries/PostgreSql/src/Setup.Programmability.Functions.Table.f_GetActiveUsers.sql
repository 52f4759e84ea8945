-- The users below a group (f_GetAllUsers) whose class is not the disconnected-user class
-- (SystemObjects.DisconnectedUserClass) or a class derived from it, as LoginGateway excludes them.
CREATE OR REPLACE FUNCTION dbo.f_GetActiveUsers(groupId integer)
RETURNS TABLE(value integer)
AS $$
BEGIN
	RETURN QUERY
	WITH RECURSIVE disconnected(id) AS (
		SELECT c."PK" FROM dbo."Classes" c WHERE c."Guid" = '43bcafc5-9f4f-48ef-acb2-2c0177ad1a7c'::uuid
		UNION
		SELECT c."PK" FROM dbo."Classes" c JOIN disconnected d ON c."BaseClassID" = d.id
	)
	SELECT a.value
	FROM dbo.f_GetAllUsers(groupId) a
	JOIN dbo."Users" u ON u."Id" = a.value
	WHERE u."ClassID" NOT IN (SELECT d.id FROM disconnected d);
END
$$ LANGUAGE plpgsql STABLE;
