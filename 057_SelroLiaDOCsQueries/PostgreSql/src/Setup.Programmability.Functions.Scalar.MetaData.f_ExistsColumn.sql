-- Whether a table of schema dbo has a column of that name (names in any case).
CREATE OR REPLACE FUNCTION dbo.f_ExistsColumn(tableName text, columnName text)
RETURNS boolean
AS $$
	SELECT EXISTS (
		SELECT 1 FROM information_schema.columns c
		WHERE c.table_schema = 'dbo' AND lower(c.table_name) = lower(tableName) AND lower(c.column_name) = lower(columnName))
$$ LANGUAGE sql STABLE;
