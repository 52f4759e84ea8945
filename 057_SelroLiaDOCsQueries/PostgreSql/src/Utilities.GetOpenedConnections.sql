-- Sessions on database {0} grouped by application, user and client: application, user, client address, active, count.
SELECT application_name::varchar, usename::varchar, COALESCE(client_addr::varchar, ''), bool_or(state = 'active'), count(*)::integer
FROM pg_stat_activity
WHERE datname = '{0}' AND pid <> pg_backend_pid()
GROUP BY application_name, usename, client_addr;
