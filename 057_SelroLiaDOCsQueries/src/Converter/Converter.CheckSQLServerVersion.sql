-- The source server's version check (LegacyForm.CheckServerVersion, on master): one row whose
-- first column is empty on a supported server (SQL Server 2005, version 9, and later), otherwise
-- the message to show, made of the caller's three values: the wizard's title, the supported
-- versions and the words for the installed version.
SELECT CASE WHEN CAST(PARSENAME(CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)), 4) AS int) < 9
	THEN N'{0}: {1} {2}: ' + CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128))
END
