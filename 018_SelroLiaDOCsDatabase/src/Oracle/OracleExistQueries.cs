/*
 * Builds the Oracle SQL text that checks whether schema objects exist, by counting matching rows
 * in the ALL_* dictionary views, and also the query that lists tables and the one that reads back
 * a constraint name. Each method first throws ArgumentNullException for a null gateway or an empty
 * name. It then reduces the name with CommonSqlExtensions.GetTableNameOnly, uppercases it and
 * quotes it through EscapeLiteral before putting it into the text. The owner filter is the
 * gateway's uppercased UserName in every method except GetAllTablesSql and GetSequenceExistsSql.
 * GetSequenceExistsSql returns a SelectQueryBuilder rather than a string.
 */
using System;
using System.Globalization;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Oracle;

public static class OracleExistQueries
{
    /// <summary>
    /// Lists table names whose owner equals database.Schema exactly as given, with no uppercasing,
    /// sorted by name.
    /// </summary>
    public static String GetAllTablesSql(DatabaseGateway database)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        return $"SELECT TABLE_NAME FROM ALL_TABLES WHERE OWNER = '{EscapeLiteral(database.Schema)}' ORDER BY TABLE_NAME";
    }

    /// <summary>
    /// The result is a single count: 0 when the table is absent, and at least 1 when it is present.
    /// </summary>
    public static String GetTableExistsSql(DatabaseGateway database, String tableName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(tableName))
            throw new ArgumentNullException(nameof(tableName));

        // Names are uppercased because Oracle keeps unquoted identifiers in uppercase in its
        // dictionary, so "orders" becomes "ORDERS" and matches the stored row.
        var tname = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, tableName).ToUpper(CultureInfo.CurrentCulture);
        return $@"SELECT COUNT(1) FROM ALL_TABLES
WHERE OWNER = '{EscapeLiteral(database.UserName.ToUpper(CultureInfo.CurrentCulture))}'
   AND TABLE_NAME = '{EscapeLiteral(tname)}'";
    }

    public static String GetViewExistsSql(DatabaseGateway database, String viewName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(viewName))
            throw new ArgumentNullException(nameof(viewName));

        var vname = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, viewName).ToUpper(CultureInfo.CurrentCulture);
        return $@"SELECT COUNT(1) FROM ALL_VIEWS
WHERE OWNER = '{EscapeLiteral(database.UserName.ToUpper(CultureInfo.CurrentCulture))}'
   AND VIEW_NAME = '{EscapeLiteral(vname)}'";
    }

    public static String GetFieldExistsSql(DatabaseGateway database, String tableName, String fieldName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(tableName))
            throw new ArgumentNullException(nameof(tableName));

        if (String.IsNullOrEmpty(fieldName))
            throw new ArgumentNullException(nameof(fieldName));

        var tname = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, tableName).ToUpper(CultureInfo.CurrentCulture);
        // The column name goes through the same name-reduction helper as table names before it is
        // uppercased.
        var cname = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, fieldName).ToUpper(CultureInfo.CurrentCulture);

        return $@"SELECT COUNT(1) FROM ALL_TAB_COLS
WHERE OWNER = '{EscapeLiteral(database.UserName.ToUpper(CultureInfo.CurrentCulture))}'
   AND TABLE_NAME = '{EscapeLiteral(tname)}'
   AND COLUMN_NAME = '{EscapeLiteral(cname)}'";
    }

    public static String GetIndexExistsSql(DatabaseGateway database, String tableName, String indexName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(tableName))
            throw new ArgumentNullException(nameof(tableName));

        if (String.IsNullOrEmpty(indexName))
            throw new ArgumentNullException(nameof(indexName));

        var tname = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, tableName).ToUpper(CultureInfo.CurrentCulture);
        var iname = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, indexName).ToUpper(CultureInfo.CurrentCulture);

        return $@"SELECT COUNT(1) FROM ALL_INDEXES
WHERE OWNER = '{EscapeLiteral(database.UserName.ToUpper(CultureInfo.CurrentCulture))}'
   AND TABLE_NAME = '{EscapeLiteral(tname)}'
   AND INDEX_NAME = '{EscapeLiteral(iname)}'";
    }

    public static String GetConstraintExistsSql(DatabaseGateway database, String tableName, String constraintName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(tableName))
            throw new ArgumentNullException(nameof(tableName));

        if (String.IsNullOrEmpty(constraintName))
            throw new ArgumentNullException(nameof(constraintName));

        var tname = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, tableName).ToUpper(CultureInfo.CurrentCulture);
        var cname = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, constraintName).ToUpper(CultureInfo.CurrentCulture);

        return $@"SELECT COUNT(1) FROM ALL_CONSTRAINTS
WHERE OWNER = '{EscapeLiteral(database.UserName.ToUpper(CultureInfo.CurrentCulture))}'
   AND TABLE_NAME = '{EscapeLiteral(tname)}'
   AND CONSTRAINT_NAME = '{EscapeLiteral(cname)}'";
    }

    /// <summary>
    /// Triggers are matched only by owner and trigger name, so no table is needed.
    /// </summary>
    public static String GetTriggerExistsSql(DatabaseGateway database, String triggerName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(triggerName))
            throw new ArgumentNullException(nameof(triggerName));

        var tname = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, triggerName).ToUpper(CultureInfo.CurrentCulture);

        return $@"SELECT COUNT(1) FROM ALL_TRIGGERS
WHERE OWNER = '{EscapeLiteral(database.UserName.ToUpper(CultureInfo.CurrentCulture))}'
   AND TRIGGER_NAME = '{EscapeLiteral(tname)}'";
    }

    /// <summary>
    /// Values go through builder.Escape rather than EscapeLiteral and are not uppercased, so the
    /// user and sequence names must be given in their stored case.
    /// </summary>
    public static SelectQueryBuilder GetSequenceExistsSql(DatabaseGateway database, String sequenceName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(sequenceName))
            throw new ArgumentNullException(nameof(sequenceName));

        var naming = database.Naming;
        var builder = SelectQueryBuilder.Create("ALL_SEQUENCES", String.Empty, database);

        // The select list is one COUNT("1") field aliased "cnt", and the owner and name terms are
        // joined with AND.
        return builder.AddValueField(new ValueField(builder, builder.SysFunc.Count("1"), "cnt", false)).WithTerm("SEQUENCE_OWNER", OperationType.Equal, builder.Escape(naming.GetTableNameOnly(database.UserName)), LogicalOperatorType.And)
            .WithTerm("SEQUENCE_NAME", OperationType.Equal, builder.Escape(naming.GetTableNameOnly(sequenceName)), LogicalOperatorType.And);
    }

    /// <summary>
    /// Returns the constraint name as stored rather than a count. Because cname is already
    /// uppercase, UPPER(CONSTRAINT_NAME) makes the match ignore case.
    /// </summary>
    public static String GetConstraintNameSql(DatabaseGateway database, String tableName, String constraintName)
    {
        if (database is null)
            throw new ArgumentNullException(nameof(database));

        if (String.IsNullOrEmpty(tableName))
            throw new ArgumentNullException(nameof(tableName));

        if (String.IsNullOrEmpty(constraintName))
            throw new ArgumentNullException(nameof(constraintName));

        var tname = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, tableName).ToUpper(CultureInfo.CurrentCulture);
        var cname = CommonSqlExtensions.GetTableNameOnly(database.Schema, database.DatabaseServer, constraintName).ToUpper(CultureInfo.CurrentCulture);

        return $@"SELECT CONSTRAINT_NAME FROM ALL_CONSTRAINTS
WHERE OWNER = '{EscapeLiteral(database.UserName.ToUpper(CultureInfo.CurrentCulture))}'
   AND TABLE_NAME = '{EscapeLiteral(tname)}'
   AND UPPER(CONSTRAINT_NAME) = '{EscapeLiteral(cname)}'";
    }

    /// <summary>
    /// Doubles each single quote so the value stays inside its SQL literal, so a'b becomes a''b.
    /// Null returns null, which interpolation renders as empty text.
    /// </summary>
    private static String EscapeLiteral(String value)
    {
        return value?.Replace("'", "''");
    }
}
