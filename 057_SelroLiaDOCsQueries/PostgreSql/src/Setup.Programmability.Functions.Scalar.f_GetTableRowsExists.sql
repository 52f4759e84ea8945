-- 1 when the table named as stored has a row, else 0.
CREATE OR REPLACE FUNCTION dbo.f_GetTableRowsExists(tableName varchar) RETURNS integer
AS $$
DECLARE
	tableId regclass := to_regclass(CASE WHEN position('.' IN tableName) > 0 THEN tableName ELSE 'dbo.' || quote_ident(tableName) END);
	result integer := 0;
BEGIN
	IF tableId IS NOT NULL THEN
		EXECUTE 'SELECT CASE WHEN EXISTS (SELECT 1 FROM ' || tableId::text || ') THEN 1 ELSE 0 END' INTO result;
	END IF;
	RETURN result;
END
$$ LANGUAGE plpgsql;
