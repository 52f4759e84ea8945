-- PostgreSQL keeps no disabled indexes: disabling ({3} = 1) leaves the indexes of table {1}.{2} as they
-- are, enabling ({3} = 0) rebuilds them.
DO $$ BEGIN IF {3} = 0 THEN EXECUTE 'REINDEX TABLE "{1}"."{2}"'; END IF; END $$;
