CREATE OR REPLACE FUNCTION dbo.f_GetProgramVersion() RETURNS varchar
AS $$ SELECT '{ProgramVersion}'::varchar $$ LANGUAGE sql IMMUTABLE;
