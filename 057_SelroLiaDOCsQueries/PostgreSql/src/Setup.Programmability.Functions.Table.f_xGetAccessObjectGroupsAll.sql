-- The access groups that linked objects pass on to an object of a reference (xAccessRights rows of the
-- linked-objects kind whose target is the object) for the given users, in force now; linkId 0 takes
-- every link. AccessTermsBuilder joins the result with the groups that allow or deny the command.
CREATE OR REPLACE FUNCTION dbo.f_xGetAccessObjectGroupsAll(referenceId integer, objectId integer, users integer[], combinedUsers integer[], linkId integer)
RETURNS TABLE("AccessGroupID" integer)
AS $$
	SELECT DISTINCT ar."AccessGroupID"
	FROM dbo."xAccessRights" ar
	WHERE ar."AccessTypeID" = 5 AND ar."xReferenceID" = referenceId AND ar."xObjectID" = objectId
		AND (linkId = 0 OR ar."LinkID" = linkId)
		AND (ar."UserID" = ANY(users) OR ar."UserID" = ANY(combinedUsers))
		AND COALESCE(ar."StartDate", now()) <= now() AND COALESCE(ar."EndDate", now()) >= now()
$$ LANGUAGE sql STABLE;
