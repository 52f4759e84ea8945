/*
 * Builds a statement that drops an index, or the constraint behind it, only when it exists, and
 * afterwards records in the index cache that it is gone. The constructor reduces the table and
 * index names to bare names. SQL Server chooses between dropping a primary key constraint and
 * dropping an index. PostgreSQL drops the name both as qualified by the naming helper and in the
 * dbo schema. Oracle uses IsUnique to choose between dropping a constraint and dropping an index.
 */
using System.Text;

using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Structure
{
    public class DropIndexQueryBuilder : StructureQuery
    {
        public DropIndexQueryBuilder( string tableName, string indexName, bool isUnique, DatabaseGateway database )
            : base( database )
        {
            TableName = Database.Naming.GetTableNameOnly( tableName );
            IndexName = Database.Naming.GetTableNameOnly( indexName );
            IsUnique = isUnique;
        }

        public string TableName
        {
            get;
            private set;
        }

        public string IndexName
        {
            get;
            private set;
        }

        public bool IsUnique
        {
            get;
            private set;
        }

        public override string ShortDescription
        {
            get
            {
                return "DROP INDEX " + TableName + "." + IndexName;
            }
        }

        public override void GetSqlText( StringBuilder builder )
        {
            // A primary key with that name is removed with ALTER TABLE ... DROP CONSTRAINT;
            // otherwise an index of that name on the table is removed with DROP INDEX; if neither
            // exists nothing runs.
            builder.AppendFormat( @"
IF EXISTS(SELECT 1 FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{1}]') AND TYPE = 'PK')
    ALTER TABLE [dbo].[{0}] DROP CONSTRAINT [{1}];
ELSE IF EXISTS(SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID('[dbo].[{0}]') AND NAME = N'{1}')
    DROP INDEX [{1}] ON [dbo].[{0}];", TableName, IndexName );
        }

        public override void GetPostgreSqlText( StringBuilder builder )
        {
            builder.AppendLine( "DROP INDEX IF EXISTS " + Database.Naming.GetTableName( IndexName ) + " CASCADE;" )
                .Append( "DROP INDEX IF EXISTS dbo." + IndexName + " CASCADE;" );
        }

        public override void GetOracleText( StringBuilder builder )
        {
            string userName = Database.UserName;
            // Oracle keeps unquoted identifiers in upper case in its dictionary views, so the
            // names are upper-cased to match the OWNER, TABLE_NAME and name comparisons.
            string tableName = TableName.ToUpper();
            string indexName = IndexName.ToUpper();
            // A unique index is treated here as backing a constraint, so the constraint is dropped
            // rather than the index.
            if ( IsUnique )
            {
                builder.AppendFormat( @"
DECLARE cnt int;
BEGIN
    SELECT COUNT(1) INTO cnt FROM ALL_CONSTRAINTS WHERE OWNER = '{0}' AND TABLE_NAME = '{1}' AND CONSTRAINT_NAME = '{2}';
    IF cnt = 1 THEN
        EXECUTE IMMEDIATE 'ALTER TABLE {0}.{1} DROP CONSTRAINT {2}';
    END IF;
END;", userName, tableName, indexName );
            }
            else
            {
                builder.AppendFormat( @"
DECLARE cnt int;
BEGIN
    SELECT COUNT(1) INTO cnt FROM ALL_INDEXES WHERE OWNER = '{0}' AND TABLE_NAME = '{1}' AND INDEX_NAME = '{2}';
    IF cnt = 1 THEN
        EXECUTE IMMEDIATE 'DROP INDEX {0}.{2}';
    END IF;
END;", userName, tableName, indexName );
            }
        }

        internal override void AfterExecution( object executeResult )
        {
            // Runs after the statement and marks the index as absent, so later existence checks do
            // not rely on an outdated cache entry.
            TableIndexExistsCache.Instance.SetIndexExists( Database, TableName, IndexName, false );
        }
    }
}
