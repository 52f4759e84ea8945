-- Objects of a reference that the given users or groups reach through an access group whose command
-- is allowed (allowed = 1) or denied (allowed = 0).
CREATE OR REPLACE FUNCTION dbo.f_GetAccessObjects(referenceId integer, commandId integer, allowed integer)
RETURNS TABLE("ObjectID" integer, "UserID" integer)
AS $$
	SELECT ar."ObjectID", ar."UserID"
	FROM dbo."xAccessRights" ar
	JOIN dbo."AccessGroupCommands" gc ON gc."GroupID" = ar."AccessGroupID" AND gc."CommandID" = commandId AND COALESCE(gc."Enable", 0) = allowed
	WHERE ar."ReferenceID" IN (0, referenceId) AND ar."StageID" = 0
$$ LANGUAGE sql STABLE;
