-- Rows of a table named as stored (with or without its schema); 0 when there is no such table.
CREATE OR REPLACE FUNCTION dbo.f_GetTableRowsCount(tableName varchar) RETURNS integer
AS $$
DECLARE
	tableId regclass := to_regclass(CASE WHEN position('.' IN tableName) > 0 THEN tableName ELSE 'dbo.' || quote_ident(tableName) END);
	result integer := 0;
BEGIN
	IF tableId IS NOT NULL THEN
		EXECUTE 'SELECT count(*)::integer FROM ' || tableId::text INTO result;
	END IF;
	RETURN result;
END
$$ LANGUAGE plpgsql;
