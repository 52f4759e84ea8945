/*
 * Wraps each PostgreSqlExistQueries SQL string in a RawQuery bound to the same gateway, so callers
 * receive a Query object instead of raw text. Argument validation runs inside the SQL method, so a
 * null gateway or an empty name throws before any RawQuery is built.
 */
using System;

namespace SelroLia.DOCs.Database.PostgreSql;

internal static class PostgreSqlExistQueryBuilders
{
    public static Query GetAllTablesQuery(DatabaseGateway database)
    {
        var sql = PostgreSqlExistQueries.GetAllTablesSql(database);
        return new SelroLia.DOCs.Database.Select.RawQuery(database, sql);
    }

    public static Query GetTableExistsQuery(DatabaseGateway database, String tableName)
    {
        var sql = PostgreSqlExistQueries.GetTableExistsSql(database, tableName);
        return new SelroLia.DOCs.Database.Select.RawQuery(database, sql);
    }

    public static Query GetViewExistsQuery(DatabaseGateway database, String viewName)
    {
        var sql = PostgreSqlExistQueries.GetViewExistsSql(database, viewName);
        return new SelroLia.DOCs.Database.Select.RawQuery(database, sql);
    }

    public static Query GetFieldExistsQuery(DatabaseGateway database, String tableName, String fieldName)
    {
        var sql = PostgreSqlExistQueries.GetFieldExistsSql(database, tableName, fieldName);
        return new SelroLia.DOCs.Database.Select.RawQuery(database, sql);
    }

    public static Query GetIndexExistsQuery(DatabaseGateway database, String tableName, String indexName)
    {
        var sql = PostgreSqlExistQueries.GetIndexExistsSql(database, tableName, indexName);
        return new SelroLia.DOCs.Database.Select.RawQuery(database, sql);
    }

    /// <summary>
    /// The resulting query returns table-name rows rather than a count.
    /// </summary>
    public static Query GetIndexTableQuery(DatabaseGateway database, String indexName)
    {
        var sql = PostgreSqlExistQueries.GetIndexTableSql(database, indexName);
        return new SelroLia.DOCs.Database.Select.RawQuery(database, sql);
    }

    public static Query GetConstraintExistsQuery(DatabaseGateway database, String tableName, String constraintName)
    {
        var sql = PostgreSqlExistQueries.GetConstraintExistsSql(database, tableName, constraintName);
        return new SelroLia.DOCs.Database.Select.RawQuery(database, sql);
    }

    public static Query GetConstraintNameQuery(DatabaseGateway database, String tableName, String constraintName)
    {
        var sql = PostgreSqlExistQueries.GetConstraintNameSql(database, tableName, constraintName);
        return new SelroLia.DOCs.Database.Select.RawQuery(database, sql);
    }
}
