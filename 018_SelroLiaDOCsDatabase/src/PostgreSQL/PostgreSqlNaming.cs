/*
 * Maps DOCs naming calls to PostgreSQL by forwarding each one to PostgreSqlExtensions along with
 * this instance's Schema and PlatformVersion. The shared Instance uses schema "dbo". The class
 * itself handles only the "_" variable prefix and the removal of a leading "@".
 */
using System;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.PostgreSQL;

internal sealed class PostgreSqlNaming : DatabaseNaming
{
    /// <summary>
    /// A shared default built with schema "dbo" and the DatabaseVersions V95 platform version.
    /// </summary>
    public static PostgreSqlNaming Instance { get; } = new("dbo", DatabaseVersions.PostgteSql.V95);

    protected override String VariableNamePrefix => "_";

    public PostgreSqlNaming(String schema, Version platformVersion) : base(schema, DatabaseServerType.PostgreSql, platformVersion)
    {
    }

    public override String GetTableName(String tableName, String alias, Boolean temporary)
    {
        return PostgreSqlExtensions.GetTableName(Schema, tableName, alias, temporary, PlatformVersion, true);
    }

    public override String GetTableName(Enum tableName, String alias, Boolean temporary)
    {
        return PostgreSqlExtensions.GetTableName(Schema, tableName, alias, temporary, PlatformVersion);
    }

    public override String GetTableNameOnly(String tableName)
    {
        return PostgreSqlExtensions.GetTableNameOnly(Schema, tableName);
    }

    public override String GetFieldName(String table, String fieldName, String alias)
    {
        return PostgreSqlExtensions.GetFieldName(Schema, table, fieldName, alias, PlatformVersion, true);
    }

    public override String GetFieldName(Enum table, Enum fieldName, String alias)
    {
        return PostgreSqlExtensions.GetFieldName(Schema, table, fieldName, alias, PlatformVersion);
    }

    /// <summary>
    /// Routes through GetTableFunction with a null alias, so the noPlatformAliasCheck argument is
    /// never passed on this path.
    /// </summary>
    public override String GetFunction(Boolean system, String function, params Object[] arguments)
    {
        return GetTableFunction(system, function, null, arguments);
    }

    public override String GetFunction(Boolean system, String function, Boolean noPlatformAliasCheck, params Object[] arguments)
    {
        return PostgreSqlExtensions.GetTableFunction(Schema, system, function, null, PlatformVersion, noPlatformAliasCheck, arguments: arguments);
    }

    public override String GetTableFunction(Boolean system, String function, String alias, params Object[] arguments)
    {
        return PostgreSqlExtensions.GetTableFunction(Schema, system, function, alias, PlatformVersion, arguments: arguments);
    }

    public override String GetAlias(String alias)
    {
        return PostgreSqlExtensions.GetAlias(Schema, alias, PlatformVersion);
    }

    public override String EscapeVariableName(String variableName)
    {
        if (!variableName.StartsWith("@"))
            return variableName;

        return variableName.Substring(1);
    }

    public override String GetConstraintName(String constraintName)
    {
        return PostgreSqlExtensions.GetConstraintName(Schema, constraintName, PlatformVersion);
    }

    public override String GetProcedure(String procedure, params Object[] arguments)
    {
        return PostgreSqlExtensions.GetProcedure(Schema, procedure, PlatformVersion, arguments);
    }

    public override String GetDatabaseName(String databaseName)
    {
        return PostgreSqlExtensions.GetDatabaseName(databaseName);
    }
}
