-- Whether a table of that name (any case) exists in schema dbo.
CREATE OR REPLACE FUNCTION dbo.f_ExistsTable(tableName text)
RETURNS boolean
AS $$
	SELECT EXISTS (
		SELECT 1 FROM information_schema.tables t
		WHERE t.table_schema = 'dbo' AND lower(t.table_name) = lower(tableName))
$$ LANGUAGE sql STABLE;
