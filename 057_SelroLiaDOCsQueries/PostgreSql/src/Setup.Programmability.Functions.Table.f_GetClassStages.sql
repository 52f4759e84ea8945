-- Scheme and default stage of each class of the reference; a class without a scheme of its own takes
-- its nearest base class's.
CREATE OR REPLACE FUNCTION dbo.f_GetClassStages(referenceId integer)
RETURNS TABLE("ClassID" integer, "SchemeID" integer, "DefaultStageID" integer)
AS $$
	WITH RECURSIVE chain AS (
		SELECT c."PK" AS classId, c."PK" AS currentId, c."BaseClassID" AS baseId, c."SchemeID" AS schemeId, c."DefaultStageID" AS stageId, 0 AS depth
		FROM dbo."Classes" c
		WHERE c."GroupID" = referenceId
		UNION ALL
		SELECT ch.classId, b."PK", b."BaseClassID", b."SchemeID", b."DefaultStageID", ch.depth + 1
		FROM chain ch
		JOIN dbo."Classes" b ON b."PK" = ch.baseId AND b."PK" <> ch.currentId
		WHERE COALESCE(ch.schemeId, 0) = 0 AND ch.depth < 64
	)
	SELECT DISTINCT ON (classId) classId, schemeId, stageId
	FROM chain
	WHERE COALESCE(schemeId, 0) <> 0
	ORDER BY classId, depth
$$ LANGUAGE sql STABLE;
