SELECT
	(SELECT count(*)::int FROM information_schema.tables WHERE table_catalog = '{0}' AND table_schema = 'dbo'),
	(SELECT count(*)::int FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE n.nspname = 'dbo' AND p.proname = 'f_getdatabaseversion');
