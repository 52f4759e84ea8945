/*
 * Builds PostgreSQL catalog query text that checks whether tables, views, columns, indexes and
 * constraints exist, or looks up an index's table or a constraint's name, all within the gateway's
 * configured schema. Each public method first rejects a null gateway and empty required names,
 * then passes each object name through CommonSqlExtensions.GetTableNameOnly with the gateway's
 * schema and server. The schema and names are inlined as quoted literals through EscapeLiteral
 * rather than sent as parameters. The methods share no state, so they can be called in any order.
 */
using System;
using System.Globalization;

namespace SelroLia.DOCs.Database.PostgreSql;

public static class PostgreSqlExistQueries
{
    /// <summary>
    /// Returns one row per ordinary table in the schema, so a schema with no tables yields an empty
    /// result rather than an error.
    /// </summary>
    public static String GetAllTablesSql(DatabaseGateway database)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        // Lists ordinary tables (relkind 'r') in the configured schema.
        return " SELECT relname AS table_name " +
            " FROM pg_catalog.pg_class pgc " +
            " JOIN pg_catalog.pg_namespace pgn ON pgc.relnamespace = pgn.oid " +
            $" WHERE relkind = 'r' AND pgn.nspname = '{EscapeLiteral(database.Schema)}'";
    }

    /// <summary>
    /// The query always returns exactly one row holding a count, which is 0 when no ordinary table
    /// of that name is in the schema.
    /// </summary>
    public static String GetTableExistsSql(DatabaseGateway database, String tableName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));
        if (String.IsNullOrEmpty(tableName))
            throw new ArgumentNullException(nameof(tableName));

        var targetTableName = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, tableName);
        // The literal is verbatim, so its line breaks become part of the SQL text, which
        // PostgreSQL treats as plain whitespace.
        return $@"SELECT count(1) FROM pg_class, pg_namespace WHERE relnamespace = pg_namespace.oid 
  AND nspname = '{EscapeLiteral(database.Schema)}'
  AND relkind = 'r'
  AND relname = '{EscapeLiteral(targetTableName)}'";
    }

    /// <summary>
    /// Same shape as the table check, but relkind 'v' limits the match to views, so a table with
    /// the given name counts as 0.
    /// </summary>
    public static String GetViewExistsSql(DatabaseGateway database, String viewName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));
        if (String.IsNullOrEmpty(viewName))
            throw new ArgumentNullException(nameof(viewName));

        var viewNameOnly = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, viewName);
        return $@"SELECT count(1) FROM pg_class, pg_namespace WHERE relnamespace = pg_namespace.oid 
  AND nspname = '{EscapeLiteral(database.Schema)}'
  AND relkind = 'v'
  AND relname = '{EscapeLiteral(viewNameOnly)}'";
    }

    /// <summary>
    /// Queries information_schema.columns rather than pg_class, and the field name goes through the
    /// same name helper as the table before it is compared with column_name.
    /// </summary>
    public static String GetFieldExistsSql(DatabaseGateway database, String tableName, String fieldName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));
        if (String.IsNullOrEmpty(tableName))
            throw new ArgumentNullException(nameof(tableName));

        var tableNameOnly = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, tableName);
        var columnName = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, fieldName);
        return $@"select count(1) from information_schema.columns 
where table_schema = '{EscapeLiteral(database.Schema)}' 
   and table_name = '{EscapeLiteral(tableNameOnly)}' 
   and column_name = '{EscapeLiteral(columnName)}'";
    }

    /// <summary>
    /// The count is scoped by both schema and table, so an index of that name on another table
    /// counts as 0.
    /// </summary>
    public static String GetIndexExistsSql(DatabaseGateway database, String tableName, String indexName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(tableName))
            throw new ArgumentNullException(nameof(tableName));

        if (String.IsNullOrEmpty(indexName))
            throw new ArgumentNullException(nameof(indexName));

        var tableNameOnly = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, tableName);
        var idxName = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, indexName);

        return $@"select count(1) from pg_catalog.pg_indexes 
where schemaname = '{EscapeLiteral(database.Schema)}' 
   and tablename = '{EscapeLiteral(tableNameOnly)}' 
   and indexname = '{EscapeLiteral(idxName)}'";
    }

    /// <summary>
    /// Returns the owning table's name rather than a count, and returns no row when the index is
    /// absent. Indexes share the schema's relation namespace in PostgreSQL, so at most one row
    /// matches.
    /// </summary>
    public static String GetIndexTableSql(DatabaseGateway database, String indexName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(indexName))
            throw new ArgumentNullException(nameof(indexName));

        // The names are compared exactly as given, like the other PostgreSQL lookups.
        var idxName = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, indexName);

        return $@"select tablename from pg_catalog.pg_indexes 
where schemaname = '{EscapeLiteral(database.Schema)}' 
   and indexname = '{EscapeLiteral(idxName)}'";
    }

    /// <summary>
    /// The match is on schema, constraint name and table together, so a same-named constraint on
    /// another table is not counted.
    /// </summary>
    public static String GetConstraintExistsSql(DatabaseGateway database, String tableName, String constraintName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(tableName))
            throw new ArgumentNullException(nameof(tableName));

        if (String.IsNullOrEmpty(constraintName))
            throw new ArgumentNullException(nameof(constraintName));

        var tableNameOnly = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, tableName);
        var cName = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, constraintName);

        return $@"select count(1) from information_schema.table_constraints 
where constraint_schema = '{EscapeLiteral(database.Schema)}' 
   and constraint_name = '{EscapeLiteral(cName)}' 
   and table_name = '{EscapeLiteral(tableNameOnly)}'";
    }

    /// <summary>
    /// Returns the stored constraint name instead of a count. limit 1 caps the result at one row,
    /// and a missing constraint yields no row.
    /// </summary>
    public static String GetConstraintNameSql(DatabaseGateway database, String tableName, String constraintName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(tableName))
            throw new ArgumentNullException(nameof(tableName));

        if (String.IsNullOrEmpty(constraintName))
            throw new ArgumentNullException(nameof(constraintName));

        var tableNameOnly = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, tableName);
        var cName = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, constraintName);
        
        return $@"select constraint_name from 
information_schema.table_constraints 
where constraint_schema = '{EscapeLiteral(database.Schema)}' 
   and constraint_name = '{EscapeLiteral(cName)}' 
   and table_name = '{EscapeLiteral(tableNameOnly)}' 
limit 1";
    }

    /// <summary>
    /// Doubles each single quote so a value can sit inside a '...' SQL literal; for example, it's
    /// becomes it''s. A null value stays null through the null-conditional call.
    /// </summary>
    private static String EscapeLiteral(String value)
    {
        return value?.Replace("'", "''");
    }
}
