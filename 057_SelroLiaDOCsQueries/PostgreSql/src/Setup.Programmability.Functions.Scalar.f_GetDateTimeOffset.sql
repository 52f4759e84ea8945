-- The value of a date parameter's default: the base value (now when NULL) moved by the offset; a
-- Date parameter (type 0) keeps the day only.
CREATE OR REPLACE FUNCTION dbo.f_GetDateTimeOffset(parameterType integer, years integer, months integer, days integer,
	hours integer, minutes integer, seconds integer, baseValue timestamp DEFAULT NULL) RETURNS timestamp
AS $$
	SELECT CASE WHEN parameterType = 0 THEN date_trunc('day', v) ELSE v END
	FROM (SELECT COALESCE(baseValue, localtimestamp) + make_interval(years, months, 0, days, hours, minutes, seconds) AS v) t
$$ LANGUAGE sql;
