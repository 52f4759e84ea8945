/*
 * Produces a call to the DropColumnObjects stored procedure for one table column, with both
 * arguments normalized and escaped for the current server. SQL Server escapes the names as given.
 * PostgreSQL reduces the table to its bare name and strips parentheses from the field name. Oracle
 * prefixes the table with the upper-cased user name. All three text methods share one builder, and
 * any other server type makes the constructor throw NotSupportedException.
 */
using System;
using System.Globalization;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Queries;

public class DropColumnObjectsQuery : Query
{
    private readonly string _tableName;
    private readonly string _fieldName;

    public DropColumnObjectsQuery(string tableName, string fieldName, DatabaseGateway database)
        : base(database)
    {
        switch (database.DatabaseServer)
        {
            case DatabaseServerType.SqlServer:
                _tableName = (string)Escape(tableName);
                _fieldName = (string)Escape(fieldName);
                break;

            case DatabaseServerType.PostgreSql:
                // Naming.GetTableNameOnly drops any schema part, so only the bare table name
                // reaches the procedure.
                _tableName = (string)Escape(database.Naming.GetTableNameOnly(tableName));
                _fieldName = (string)Escape(fieldName.RemoveParentheses());
                break;

            case DatabaseServerType.Oracle:
                // For example, user "docs" and table "T1" become "DOCS.T1" before escaping;
                // ToUpper uses the current culture.
                _tableName = (string)database.Escape(database.UserName.ToUpper(CultureInfo.CurrentCulture) + "." + tableName);
                _fieldName = (string)database.Escape(fieldName);
                break;

            default:
                throw new NotSupportedException($"database.DatabaseServer = {database.DatabaseServer}");
        }
    }

    public override void GetSqlText(StringBuilder builder)
    {
        GetCommonServerText(builder);
    }

    public override void GetPostgreSqlText(StringBuilder builder)
    {
        GetCommonServerText(builder);
    }

    public override void GetOracleText(StringBuilder builder)
    {
        GetCommonServerText(builder);
    }

    private void GetCommonServerText(StringBuilder builder)
    {
        // Proc formats the procedure call from the two values already escaped in the constructor.
        var sql = Proc(StoredProcedures.DropColumnObjects, _tableName, _fieldName);
        builder.Append(sql);
    }
}
