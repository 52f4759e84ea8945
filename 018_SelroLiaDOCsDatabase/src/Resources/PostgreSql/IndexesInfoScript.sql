-- Indexes of table {1} in schema {0}: the one named {2}, or every one when the name is empty; the
-- primary key's only when {3} is 1. One row an index: its name first, then its unique flag and size.
SELECT i.relname, x.indisunique, pg_relation_size(x.indexrelid) AS "INDEX_SIZE"
  FROM pg_index x
  JOIN pg_class t ON t.oid = x.indrelid
  JOIN pg_namespace s ON s.oid = t.relnamespace
  JOIN pg_class i ON i.oid = x.indexrelid
 WHERE lower(s.nspname) = lower('{0}') AND lower(t.relname) = lower('{1}')
   AND ('{2}' = '' OR lower(i.relname) = lower('{2}'))
   AND ({3} = 1 OR NOT x.indisprimary)
 ORDER BY i.relname
