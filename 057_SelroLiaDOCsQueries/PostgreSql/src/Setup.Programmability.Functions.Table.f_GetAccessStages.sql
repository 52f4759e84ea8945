-- Stages on which the given command is allowed (allowed = 1) or denied (allowed = 0), with the
-- users or groups the access is given to.
CREATE OR REPLACE FUNCTION dbo.f_GetAccessStages(commandId integer, allowed integer)
RETURNS TABLE("StageID" integer, "UserID" integer)
AS $$
	SELECT ar."StageID", ar."UserID"
	FROM dbo."xAccessRights" ar
	JOIN dbo."AccessGroupCommands" gc ON gc."GroupID" = ar."AccessGroupID" AND gc."CommandID" = commandId AND COALESCE(gc."Enable", 0) = allowed
	WHERE ar."StageID" <> 0
$$ LANGUAGE sql STABLE;
