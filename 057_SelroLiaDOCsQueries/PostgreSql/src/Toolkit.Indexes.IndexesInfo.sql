-- Indexes of table {0} in schema {1} (the primary key stays with the columns), one row an index column:
-- 0 index, 1 column (or the key expression), 2 key ordination (1 = clustered), 3 unique, 4 column position,
-- 5 included column, 6 descending, 7 table.
SELECT i.relname,
       COALESCE(a.attname, pg_get_indexdef(x.indexrelid, k.n, true)),
       CASE WHEN x.indisclustered THEN 1 ELSE 2 END,
       x.indisunique,
       k.n,
       (k.n > x.indnkeyatts),
       (k.n <= x.indnkeyatts AND (x.indoption[k.n - 1] & 1) = 1),
       t.relname
  FROM pg_index x
  JOIN pg_class t ON t.oid = x.indrelid
  JOIN pg_namespace s ON s.oid = t.relnamespace
  JOIN pg_class i ON i.oid = x.indexrelid
  CROSS JOIN LATERAL generate_series(1, x.indnatts) AS k(n)
  LEFT JOIN pg_attribute a ON a.attrelid = t.oid AND a.attnum = x.indkey[k.n - 1] AND x.indkey[k.n - 1] <> 0
 WHERE NOT x.indisprimary AND lower(s.nspname) = lower('{1}') AND lower(t.relname) = lower('{0}')
 ORDER BY i.relname, k.n;
