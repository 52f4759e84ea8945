-- Foreign keys of table {0} in schema {1}, one row a column pair: 0 master table, 1 master schema,
-- 2 master column, 3 table, 4 key name, 5 column, 6 update action, 7 delete action
-- (ForeignKeyActionType: 0 no action, 1 cascade, 2 set null, 3 set default, 4 restrict).
SELECT m.relname, ms.nspname, ma.attname, t.relname, c.conname, a.attname,
       CASE c.confupdtype WHEN 'c' THEN 1 WHEN 'n' THEN 2 WHEN 'd' THEN 3 WHEN 'r' THEN 4 ELSE 0 END,
       CASE c.confdeltype WHEN 'c' THEN 1 WHEN 'n' THEN 2 WHEN 'd' THEN 3 WHEN 'r' THEN 4 ELSE 0 END
  FROM pg_constraint c
  JOIN pg_class t ON t.oid = c.conrelid
  JOIN pg_namespace s ON s.oid = t.relnamespace
  JOIN pg_class m ON m.oid = c.confrelid
  JOIN pg_namespace ms ON ms.oid = m.relnamespace
  CROSS JOIN LATERAL generate_subscripts(c.conkey, 1) AS k(n)
  JOIN pg_attribute a ON a.attrelid = t.oid AND a.attnum = c.conkey[k.n]
  JOIN pg_attribute ma ON ma.attrelid = m.oid AND ma.attnum = c.confkey[k.n]
 WHERE c.contype = 'f' AND lower(s.nspname) = lower('{1}') AND lower(t.relname) = lower('{0}')
 ORDER BY c.conname, k.n;
