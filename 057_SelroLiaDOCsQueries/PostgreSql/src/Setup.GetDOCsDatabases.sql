SELECT datname::varchar FROM pg_database WHERE NOT datistemplate AND datname <> 'postgres' ORDER BY datname;
