-- The stage rows of the access-rights cache (arc_s_StageID > 0, reference and object 0, the rows the
-- stage access checks read), as 021's AccessRightsCacheGateway.RefreshStage calls it:
-- select dbo."accesscache_refreshstage"(commandId, stageId). Command 0 (AccessCommandId.Any) stands for
-- every command, stage 0 for every stage. The rows are built anew from the stage rules in force
-- (xAccessRights rows of a stage with no reference, object or link): for each holder of a rule, each
-- command of the rule's access group, allowed (1) unless a rule of that holder denies it (0).
CREATE OR REPLACE FUNCTION dbo.accessCache_RefreshStage(commandId integer, stageId integer)
RETURNS void
AS $$
BEGIN
	DELETE FROM dbo."AccessRightsCache"
	WHERE "arc_s_StageID" > 0 AND (stageId = 0 OR "arc_s_StageID" = stageId)
		AND (commandId = 0 OR "arc_CommandID" = commandId);

	INSERT INTO dbo."AccessRightsCache" ("arc_UserID", "arc_CommandID", "arc_Enabled", "arc_ReferenceID", "arc_s_AccessObjectID",
		"arc_AccessDirection", "arc_s_StageID", "arc_s_AuthorID", "arc_FromReferenceID", "arc_FromObjectID", "arc_StartDate", "arc_EndDate")
	SELECT ar."UserID", gc."CommandID", MIN(COALESCE(gc."Enable", 0)), 0, 0, 0, ar."StageID", 0, 0, 0, ar."StartDate", ar."EndDate"
	FROM dbo."xAccessRights" ar
	JOIN dbo."AccessGroupCommands" gc ON gc."GroupID" = ar."AccessGroupID"
	WHERE ar."StageID" > 0 AND (stageId = 0 OR ar."StageID" = stageId)
		AND ar."ReferenceID" = 0 AND ar."ObjectID" = 0 AND ar."LinkID" = 0
		AND ar."EndDate" > LOCALTIMESTAMP
		AND (commandId = 0 OR gc."CommandID" = commandId)
	GROUP BY ar."UserID", gc."CommandID", ar."StageID", ar."StartDate", ar."EndDate";
END
$$ LANGUAGE plpgsql;
