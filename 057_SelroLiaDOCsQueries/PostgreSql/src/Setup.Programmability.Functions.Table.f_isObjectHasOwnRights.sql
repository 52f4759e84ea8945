-- 1 when the object of the reference has access rules of its own (xAccessRights rows of the object kind),
-- else 0: an object without them takes the rules of its parent or of its reference.
CREATE OR REPLACE FUNCTION dbo.f_isObjectHasOwnRights(referenceId integer, objectId integer)
RETURNS integer
AS $$
	SELECT CASE WHEN EXISTS (
		SELECT 1 FROM dbo."xAccessRights" ar
		WHERE ar."ReferenceID" = referenceId AND ar."ObjectID" = objectId AND objectId <> 0 AND ar."AccessTypeID" = 2 AND ar."StageID" = 0
	) THEN 1 ELSE 0 END
$$ LANGUAGE sql STABLE;
