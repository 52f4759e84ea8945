-- Runs inside the new database {0}: its schema {1}, where the extensions and every product object go.
CREATE SCHEMA IF NOT EXISTS {1};
