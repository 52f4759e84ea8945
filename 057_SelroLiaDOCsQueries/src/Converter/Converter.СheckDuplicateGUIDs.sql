-- The rows of an old table that share their guid with another row (OldDatabase.CheckGuid), given
-- the table's ParTableID and the mode. Mode 0 lists them: the key named after the table, then the
-- guid. Any other mode gives each such row but the first (by key) a new guid.
DECLARE @PartableID int;
DECLARE @Check int;
DECLARE @TableName nvarchar(256);
DECLARE @Name nvarchar(256);
DECLARE @KeyField sysname;
DECLARE @GuidField sysname;
SET @PartableID = {0};
SET @Check = {1};

SELECT @TableName = dbo.GetBracketON(pp.TableName), @Name = dbo.GetBracketOFF(pp.TableName), @KeyField = pp.KeyField,
	@GuidField = (SELECT col.name FROM sys.all_columns col WHERE col.object_id = OBJECT_ID(pp.TableName)
		AND col.name = dbo.GetTableGUIDfield(pp.TableName))
FROM ParPlaces pp WHERE pp.ParTableID = @PartableID;

IF @GuidField IS NOT NULL AND IsNull(@KeyField, '') <> ''
BEGIN
	IF @Check > 0
		EXEC ('UPDATE t SET [' + @GuidField + '] = NEWID() FROM ' + @TableName + ' t WHERE t.[' + @GuidField + '] IS NOT NULL'
			+ ' AND t.[' + @KeyField + '] NOT IN (SELECT MIN([' + @KeyField + ']) FROM ' + @TableName + ' GROUP BY [' + @GuidField + '])');
	ELSE
		EXEC ('SELECT t.[' + @KeyField + '] AS [' + @Name + '], t.[' + @GuidField + '] FROM ' + @TableName + ' t WHERE t.[' + @GuidField + '] IN'
			+ ' (SELECT [' + @GuidField + '] FROM ' + @TableName + ' GROUP BY [' + @GuidField + '] HAVING COUNT(*) > 1)'
			+ ' ORDER BY t.[' + @GuidField + '], t.[' + @KeyField + ']');
END
