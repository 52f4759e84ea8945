-- Whether the rules that links pass on to an object let the users run the command: one row, arc_Enabled
-- 0 when a passed-on group denies it, else 1 (also when no link passes rules on). AccessTermsBuilder
-- multiplies it with the access cache's value.
CREATE OR REPLACE FUNCTION dbo.f_xGetLinkAccessRights(referenceId integer, objectId integer, commandId integer, users integer[])
RETURNS TABLE("arc_Enabled" integer)
AS $$
	SELECT CASE WHEN EXISTS (
		SELECT 1
		FROM dbo."xAccessRights" ar
		JOIN dbo."AccessGroupCommands" gc ON gc."GroupID" = ar."AccessGroupID" AND gc."CommandID" = commandId AND COALESCE(gc."Enable", 0) = 0
		WHERE ar."AccessTypeID" = 5 AND ar."xReferenceID" = referenceId AND ar."xObjectID" = objectId
			AND ar."UserID" = ANY(users)
			AND COALESCE(ar."StartDate", now()) <= now() AND COALESCE(ar."EndDate", now()) >= now()
	) THEN 0 ELSE 1 END
$$ LANGUAGE sql STABLE;
