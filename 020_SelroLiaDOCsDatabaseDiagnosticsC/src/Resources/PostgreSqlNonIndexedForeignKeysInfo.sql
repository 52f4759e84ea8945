-- Foreign keys of schema {0} whose columns are not the leading columns of any index of their
-- table (ForeignKeysIndexingDiagnostics): table_name, foreign_key_name.
SELECT c.conrelid::regclass::text AS table_name, c.conname AS foreign_key_name
  FROM pg_constraint c
  JOIN pg_namespace n ON n.oid = c.connamespace
 WHERE c.contype = 'f' AND lower(n.nspname) = lower('{0}')
   AND NOT EXISTS (SELECT 1 FROM pg_index i
                    WHERE i.indrelid = c.conrelid
                      AND (i.indkey::int2[])[0:array_length(c.conkey, 1) - 1] @> c.conkey)
 ORDER BY 1, 2;
