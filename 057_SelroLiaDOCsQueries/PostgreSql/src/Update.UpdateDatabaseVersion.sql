CREATE OR REPLACE FUNCTION dbo.f_GetDatabaseVersion() RETURNS integer
AS $$ SELECT {DatabaseVersion} $$ LANGUAGE sql IMMUTABLE;
