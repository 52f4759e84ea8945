-- 1 when a function or procedure named {1} (any case: unquoted names are folded) exists in schema {0}, else 0 (ItemExistsQuery).
SELECT CASE WHEN EXISTS (
	SELECT 1 FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
	WHERE lower(n.nspname) = lower('{0}') AND lower(p.proname) = lower('{1}')
) THEN 1 ELSE 0 END
