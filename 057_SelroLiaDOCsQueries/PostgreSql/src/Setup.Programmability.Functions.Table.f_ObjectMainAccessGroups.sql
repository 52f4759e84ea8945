-- The access groups that reach an object of a reference for the given users (users and combinedUsers:
-- the user and its groups), limited to the given groups (those that allow, or those that deny, the
-- command), as AccessTermsBuilder passes them: the object's own rules, else its parent's, else the
-- reference's; the rules of its stage; the author group when the user is the object's author.
-- Only rules in force now (StartDate..EndDate) count.
CREATE OR REPLACE FUNCTION dbo.f_ObjectMainAccessGroups(referenceId integer, objectId integer, parentId integer, stageId integer,
	authorId integer, authorAccessGroupId integer, userId integer, users integer[], groups integer[], combinedUsers integer[])
RETURNS TABLE("AccessGroupID" integer)
AS $$
	WITH holder AS (
		SELECT CASE
			WHEN dbo.f_isObjectHasOwnRights(referenceId, objectId) = 1 THEN objectId
			WHEN parentId <> 0 AND dbo.f_isObjectHasOwnRights(referenceId, parentId) = 1 THEN parentId
			ELSE 0 END AS id
	)
	SELECT ar."AccessGroupID"
	FROM dbo."xAccessRights" ar, holder
	WHERE ar."AccessGroupID" = ANY(groups)
		AND (ar."UserID" = ANY(users) OR ar."UserID" = ANY(combinedUsers))
		AND COALESCE(ar."StartDate", now()) <= now() AND COALESCE(ar."EndDate", now()) >= now()
		AND ((ar."AccessTypeID" IN (1, 2) AND ar."StageID" = 0 AND ar."ObjectID" = holder.id
				AND ar."ReferenceID" IN (0, referenceId))
			OR (stageId <> 0 AND ar."StageID" = stageId AND ar."ObjectID" = 0))
	UNION
	SELECT authorAccessGroupId
	WHERE authorAccessGroupId <> 0 AND authorId <> 0 AND authorId = userId AND authorAccessGroupId = ANY(groups)
$$ LANGUAGE sql STABLE;
