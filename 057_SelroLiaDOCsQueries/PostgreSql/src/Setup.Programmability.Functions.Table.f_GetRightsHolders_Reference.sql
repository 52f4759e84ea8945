-- The users and groups whose rules reach an object of a reference: the object's own rules, else its
-- parent's, else the reference's, and the rules of its stage; the author when the reference gives authors
-- a group.
CREATE OR REPLACE FUNCTION dbo.f_GetRightsHolders_Reference(referenceId integer, objectId integer, parentId integer, stageId integer, authorId integer)
RETURNS TABLE("UserID" integer)
AS $$
	WITH holder AS (
		SELECT CASE
			WHEN dbo.f_isObjectHasOwnRights(referenceId, objectId) = 1 THEN objectId
			WHEN parentId <> 0 AND dbo.f_isObjectHasOwnRights(referenceId, parentId) = 1 THEN parentId
			ELSE 0 END AS id
	)
	SELECT ar."UserID"
	FROM dbo."xAccessRights" ar, holder
	WHERE (ar."AccessTypeID" IN (1, 2) AND ar."StageID" = 0 AND ar."ObjectID" = holder.id AND ar."ReferenceID" IN (0, referenceId))
		OR (stageId <> 0 AND ar."StageID" = stageId AND ar."ObjectID" = 0)
	UNION
	SELECT authorId WHERE authorId <> 0
$$ LANGUAGE sql STABLE;
