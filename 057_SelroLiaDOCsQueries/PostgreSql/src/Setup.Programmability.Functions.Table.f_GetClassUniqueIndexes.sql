-- The unique index of each class of the reference; a class without one of its own takes its nearest
-- base class's.
CREATE OR REPLACE FUNCTION dbo.f_GetClassUniqueIndexes(referenceId integer)
RETURNS TABLE("ClassID" integer, "UniqueIndexID" integer)
AS $$
	WITH RECURSIVE chain AS (
		SELECT c."PK" AS classId, c."PK" AS currentId, c."BaseClassID" AS baseId, c."UniqueIndexID" AS indexId, 0 AS depth
		FROM dbo."Classes" c
		WHERE c."GroupID" = referenceId
		UNION ALL
		SELECT ch.classId, b."PK", b."BaseClassID", b."UniqueIndexID", ch.depth + 1
		FROM chain ch
		JOIN dbo."Classes" b ON b."PK" = ch.baseId AND b."PK" <> ch.currentId
		WHERE COALESCE(ch.indexId, 0) = 0 AND ch.depth < 64
	)
	SELECT DISTINCT ON (classId) classId, indexId
	FROM chain
	WHERE COALESCE(indexId, 0) <> 0
	ORDER BY classId, depth
$$ LANGUAGE sql STABLE;
