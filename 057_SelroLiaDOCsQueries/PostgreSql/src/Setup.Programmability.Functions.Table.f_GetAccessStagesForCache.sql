-- Access cache rows of a user for stages: for every stage rule that the user or one of its groups holds,
-- each command of the rule's access group, allowed (1) or denied (0).
CREATE OR REPLACE FUNCTION dbo.f_GetAccessStagesForCache(userId integer)
RETURNS TABLE("arc_UserID" integer, "arc_CommandID" integer, "arc_Enabled" integer, "arc_ReferenceID" integer, "arc_s_StageID" integer,
	"arc_StartDate" timestamp, "arc_EndDate" timestamp)
AS $$
	SELECT userId, gc."CommandID", COALESCE(gc."Enable", 0), ar."ReferenceID", ar."StageID", ar."StartDate", ar."EndDate"
	FROM dbo."xAccessRights" ar
	JOIN dbo.f_GetUserGroups(userId) g ON g.value = ar."UserID"
	JOIN dbo."AccessGroupCommands" gc ON gc."GroupID" = ar."AccessGroupID"
	WHERE ar."StageID" <> 0
$$ LANGUAGE sql STABLE;
