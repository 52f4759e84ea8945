/*
 * Reports whether a table name is already taken in the current database. It counts
 * information_schema table rows in schema dbo, compares schema and table names without regard to
 * case, and quotes the name with EscapeLiteral.
 */
using System;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.PostgreSQL;

internal sealed class PostgreSqlNamePickup : DatabaseNamePickup
{
    public PostgreSqlNamePickup(DatabaseGateway databaseGateway) : base(databaseGateway)
    {
    }

    public override bool IsTableNameUsedForSystemTable(String tableName)
    {
        String queryString = String.Concat("select count(*) as exists " +
            " from information_schema.tables tables " +
            " where upper(tables.table_schema) = upper('dbo') " +
            " and tables.table_type like '%TABLE%' " +
            " and tables.table_catalog = '", EscapeLiteral(DatabaseGateway.DatabaseName), "' ",
            " and upper(tables.table_name) = upper('", EscapeLiteral(tableName), "')");

        // A result of -1, which is also the value passed to ExecuteScalar, is treated as failure
        // and raises InvalidOperationException carrying the query text. Any count above 0 means
        // the name is taken.
        Int32 result = DatabaseGateway.ExecuteScalar(queryString, -1).GetInt32Value();
        if (result == -1)
            throw new InvalidOperationException(queryString);

        return result > 0;
    }

    private static String EscapeLiteral(String value)
    {
        return value?.Replace("'", "''");
    }
}
