-- Access cache rows (AccessRightsCache columns) of a user: for every rule in force that the user or one of
-- its groups holds outside stages, each command of the rule's access group, allowed (1) or denied (0).
CREATE OR REPLACE FUNCTION dbo.f_GetAccessForCache(userId integer)
RETURNS TABLE("arc_UserID" integer, "arc_CommandID" integer, "arc_Enabled" integer, "arc_ReferenceID" integer,
	"arc_s_AccessObjectID" integer, "arc_AccessDirection" integer, "arc_StartDate" timestamp, "arc_EndDate" timestamp)
AS $$
	SELECT userId, gc."CommandID", COALESCE(gc."Enable", 0), ar."ReferenceID", ar."ObjectID", COALESCE(ar."AccessDirection", 0),
		ar."StartDate", ar."EndDate"
	FROM dbo."xAccessRights" ar
	JOIN dbo.f_GetUserGroups(userId) g ON g.value = ar."UserID"
	JOIN dbo."AccessGroupCommands" gc ON gc."GroupID" = ar."AccessGroupID"
	WHERE ar."StageID" = 0 AND ar."AccessTypeID" <> 5
$$ LANGUAGE sql STABLE;
