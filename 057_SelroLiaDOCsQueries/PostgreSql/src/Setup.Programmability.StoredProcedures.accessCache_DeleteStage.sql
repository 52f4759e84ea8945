-- Removes a deleted stage's rows from the access-rights cache, as 021's AccessRightsCacheGateway.DeleteStage
-- calls it: select dbo."accesscache_deletestage"(commandId, stageId). Command 0 (AccessCommandId.Any) stands
-- for every command.
CREATE OR REPLACE FUNCTION dbo.accessCache_DeleteStage(commandId integer, stageId integer)
RETURNS void
AS $$
	DELETE FROM dbo."AccessRightsCache"
	WHERE "arc_s_StageID" = stageId AND (commandId = 0 OR "arc_CommandID" = commandId);
$$ LANGUAGE sql;
