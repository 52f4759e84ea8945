/*
 * Builds SQL Server query text that tells whether a table, view, column, index or constraint
 * exists, and hands the string back without running it. Each method first throws
 * ArgumentNullException for a null gateway or a null or empty name. It then passes the name
 * through CommonSqlExtensions.GetTableNameOnly, using the gateway's Schema and DatabaseServer, and
 * upper-cases the result. Most methods return a query that yields a single 1/0 or a count.
 * GetIfObjectExistsSql instead returns an unfinished IF clause that the caller must complete with
 * a statement.
 */
using System;
using System.Globalization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database
{
    public static class SqlExistQueries
    {
        public static string GetAllTablesSql( DatabaseGateway database )
        {
            if( database == null )
                throw new ArgumentNullException( nameof( database ) );

            // Lists only base tables, so views are excluded. The database name is bracketed, and
            // the schema is compared after RemoveParentheses strips it.
            return $"SELECT TABLE_NAME  FROM [{database.DatabaseName}].INFORMATION_SCHEMA.TABLES  WHERE TABLE_SCHEMA = '{CommonSqlExtensions.RemoveParentheses( database.Schema )}'    AND TABLE_TYPE = 'BASE TABLE'";
        }

        public static string GetTableExistsSql( DatabaseGateway database, string tableName )
        {
            if( database == null )
                throw new ArgumentNullException( nameof( database ) );
            if( String.IsNullOrEmpty( tableName ) )
                throw new ArgumentNullException( nameof( tableName ) );

            // Invariant culture keeps the upper-casing independent of the thread's current
            // culture, so the same input always produces the same SQL text.
            string name = CommonSqlExtensions.GetTableNameOnly( database.Schema, database.DatabaseServer, tableName ).ToUpper( CultureInfo.InvariantCulture );

            // Type 'U' matches user tables only. The CASE gives exactly one row holding 1 when the
            // table is found and 0 otherwise, which the caller can read as a scalar.
            return $"SELECT CASE WHEN OBJECT_ID('{ name }', 'U') IS NOT NULL THEN 1 ELSE 0 END";
        }

        public static string GetViewExistsSql( DatabaseGateway database, string viewName )
        {
            if( database == null )
                throw new ArgumentNullException( nameof( database ) );
            if( String.IsNullOrEmpty( viewName ) )
                throw new ArgumentNullException( nameof( viewName ) );

            string name = CommonSqlExtensions.GetTableNameOnly( database.Schema, database.DatabaseServer, viewName ).ToUpper( CultureInfo.InvariantCulture );

            // Same shape as the table check, but type 'V' restricts the match to views.
            return $"SELECT CASE WHEN OBJECT_ID('{ name }', 'V') IS NOT NULL THEN 1 ELSE 0 END";
        }

        public static string GetFieldExistsSql( DatabaseGateway database, string tableName, string fieldName )
        {
            if( database == null )
                throw new ArgumentNullException( nameof( database ) );
            if( String.IsNullOrEmpty( tableName ) )
                throw new ArgumentNullException( nameof( tableName ) );
            if( String.IsNullOrEmpty( fieldName ) )
                throw new ArgumentNullException( nameof( fieldName ) );

            string tableNameOnly = CommonSqlExtensions.GetTableNameOnly( database.Schema, database.DatabaseServer, tableName ).ToUpper( CultureInfo.InvariantCulture );
            string fieldNameOnly = CommonSqlExtensions.GetTableNameOnly( database.Schema, database.DatabaseServer, fieldName ).ToUpper( CultureInfo.InvariantCulture );

            // Returns the number of matching rows in syscolumns, so 0 means the column is absent.
            // If OBJECT_ID finds no table, it yields NULL, no row matches, and the count is 0.
            return $"SELECT COUNT(1) FROM syscolumns  WHERE id = OBJECT_ID('{tableNameOnly}', 'U')    AND name = '{fieldNameOnly}'";
        }

        public static string GetIndexExistsSql( DatabaseGateway database, string tableName, string indexName )
        {
            if( database == null )
                throw new ArgumentNullException( nameof( database ) );
            if( String.IsNullOrEmpty( tableName ) )
                throw new ArgumentNullException( nameof( tableName ) );
            if( String.IsNullOrEmpty( indexName ) )
                throw new ArgumentNullException( nameof( indexName ) );

            string indexNameOnly = CommonSqlExtensions.GetTableNameOnly( database.Schema, database.DatabaseServer, indexName ).ToUpper( CultureInfo.InvariantCulture );

            // Counts rows in sys.indexes with this name, so a result above 1 is possible; callers
            // should treat any nonzero value as existing.
            return $"SELECT COUNT(1) FROM sys.indexes i  WHERE i.name = '{indexNameOnly}'";
        }

        public static string GetConstraintExistsSql( DatabaseGateway database, string tableName, string constraintName )
        {
            if( database == null )
                throw new ArgumentNullException( nameof( database ) );
            if( String.IsNullOrEmpty( tableName ) )
                throw new ArgumentNullException( nameof( tableName ) );
            if( String.IsNullOrEmpty( constraintName ) )
                throw new ArgumentNullException( nameof( constraintName ) );

            string constraintNameOnly = CommonSqlExtensions.GetTableNameOnly( database.Schema, database.DatabaseServer, constraintName ).ToUpper( CultureInfo.InvariantCulture );
            // Yields 1 when the name belongs to a foreign key ('F') or a primary key ('PK'). Any
            // other kind of constraint yields 0.
            return $"SELECT CASE WHEN   (OBJECT_ID('{constraintNameOnly}', 'F') IS NOT NULL OR OBJECT_ID('{constraintNameOnly}', 'PK') IS NOT NULL) THEN 1 ELSE 0 END";
        }

        public static string GetIfObjectExistsSql( DatabaseGateway database, string objectName, string objectType, bool checkExistence = true )
        {
            if( database == null )
                throw new ArgumentNullException( nameof( database ) );
            if( String.IsNullOrEmpty( objectName ) )
                throw new ArgumentNullException( nameof( objectName ) );
            if( String.IsNullOrEmpty( objectType ) )
                throw new ArgumentNullException( nameof( objectType ) );

            string name = CommonSqlExtensions.GetTableNameOnly( database.Schema, database.DatabaseServer, objectName );

            // If the normalized name is MYVIEW and objectType is "v", the result is "IF
            // OBJECT_ID('MYVIEW', 'V') IS NOT NULL ". Setting checkExistence to false drops "NOT
            // ", so the caller's statement runs only when the object is missing. The trailing
            // space separates the clause from whatever the caller appends.
            return $@"IF OBJECT_ID('{name.ToUpper( CultureInfo.InvariantCulture )}', '{objectType.ToUpper( CultureInfo.InvariantCulture )}') IS {(checkExistence ? "NOT " : "")}NULL ";
        }

        public static string GetIfViewExistsSql( DatabaseGateway database, string viewName, bool checkExistence = true )
        {
            // Fixes the object type to "V" and otherwise applies the same validation and output as
            // GetIfObjectExistsSql.
            return GetIfObjectExistsSql( database, viewName, "V", checkExistence );
        }
    }
}
