-- Whether a function or procedure of that name (any case) exists in schema dbo.
CREATE OR REPLACE FUNCTION dbo.f_ExistsFunction(functionName text)
RETURNS boolean
AS $$
	SELECT EXISTS (
		SELECT 1 FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
		WHERE n.nspname = 'dbo' AND lower(p.proname) = lower(functionName))
$$ LANGUAGE sql STABLE;
