-- Columns of table {0} in schema {3} ({1}, {2} unused), one row a column, in the order DatabaseTablesToolkit reads:
-- 0 schema, 1 table, 2 column, 3 type, 4 length, 5 identity, 6 nullable, 7 default, 8 primary key name,
-- 9 in primary key, 10 position, 11 maximum length or precision, 12 scale, 13 identity start, 14 identity step.
SELECT c.table_schema, c.table_name, c.column_name, c.data_type,
       COALESCE(c.character_maximum_length, 0),
       (c.is_identity = 'YES' OR COALESCE(c.column_default, '') LIKE 'nextval(%'),
       (c.is_nullable = 'YES'),
       c.column_default,
       pk.constraint_name,
       (pk.constraint_name IS NOT NULL),
       c.ordinal_position,
       COALESCE(CASE WHEN c.data_type = 'numeric' THEN c.numeric_precision ELSE c.character_maximum_length END, -1),
       COALESCE(c.numeric_scale, -1),
       CAST(c.identity_start AS bigint),
       CAST(c.identity_increment AS bigint)
  FROM information_schema.columns c
  LEFT JOIN (SELECT tc.constraint_name, kcu.column_name
               FROM information_schema.table_constraints tc
               JOIN information_schema.key_column_usage kcu
                 ON kcu.constraint_schema = tc.constraint_schema AND kcu.constraint_name = tc.constraint_name
                AND kcu.table_name = tc.table_name
              WHERE tc.constraint_type = 'PRIMARY KEY' AND lower(tc.table_schema) = lower('{3}')
                AND lower(tc.table_name) = lower('{0}')) pk ON pk.column_name = c.column_name
 WHERE lower(c.table_schema) = lower('{3}') AND lower(c.table_name) = lower('{0}')
 ORDER BY c.ordinal_position;
