-- Access groups whose command is allowed (allowed = 1) or denied (allowed = 0).
CREATE OR REPLACE FUNCTION dbo.f_GetAccessGroups(commandId integer, allowed integer)
RETURNS TABLE(value integer)
AS $$
	SELECT gc."GroupID"
	FROM dbo."AccessGroupCommands" gc
	WHERE gc."CommandID" = commandId AND COALESCE(gc."Enable", 0) = allowed
$$ LANGUAGE sql STABLE;
