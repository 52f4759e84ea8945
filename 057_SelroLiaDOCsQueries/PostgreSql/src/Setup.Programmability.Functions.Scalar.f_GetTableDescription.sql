-- The table's columns as lines 'name: type', in column order.
CREATE OR REPLACE FUNCTION dbo.f_GetTableDescription(tableName varchar) RETURNS text
AS $$
	SELECT string_agg(c.column_name || ': ' || c.data_type, E'\n' ORDER BY c.ordinal_position)
	FROM information_schema.columns c
	WHERE c.table_schema = 'dbo' AND lower(c.table_name) = lower(tableName)
$$ LANGUAGE sql;
