/*
 * Drops a table when it exists and keeps the table caches in step. SQL Server and PostgreSQL each
 * get a single guarded DROP statement. Oracle runs through ExecuteOracle, which checks the table
 * cache, drops dependent triggers, drops the table and then its SQ_ sequence. The column and
 * existence caches are cleared after every execution, and also before it on SQL Server; on Oracle
 * the table-name cache is cleared as well.
 */
using System;
using System.Collections.Generic;
using System.Text;

using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Oracle;
using SelroLia.DOCs.Database.Resources;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Structure
{
    public class DropTableQueryBuilder : StructureQuery
    {
        /// <summary>
        /// isTempTable changes the existence check on SQL Server and the drop path on Oracle;
        /// dropSequence matters only for Oracle permanent tables.
        /// </summary>
        public DropTableQueryBuilder(string tableName, DatabaseGateway database, bool isTempTable = false, bool dropSequence = true) : base(database)
        {
            TableName = tableName;
            IsTempTable = isTempTable;
            DropSequence = dropSequence;
        }

        public string TableName { get; }

        public bool IsTempTable { get; }
        public bool DropSequence { get; }

        public override string ShortDescription
        { 
            get
            {
                return "DROP TABLE " + TableName;
            }
        }

        internal override void ChecksBeforeExecution()
        {
            base.ChecksBeforeExecution();

            // Only SQL Server clears the caches before running as well as after.
            if ( Database.DatabaseServer != DatabaseServerType.SqlServer )
            {
                return;
            }

            TableColumnsExistCache.Instance.RemoveTable( Database, TableName );
            TableExistCache.Instance.RemoveTable( Database, TableName );
        }

        internal override void AfterExecution( object executeResult )
        {
            TableColumnsExistCache.Instance.RemoveTable( Database, TableName );
            TableExistCache.Instance.RemoveTable( Database, TableName );

            if ( DatabaseServer != DatabaseServerType.Oracle )
            {
                return;
            }

            var tableName = OracleExtensions.GetTableNameOnly( Database.Schema, TableName );
            OracleTableNamesCache.RemoveTableNameFromCache( tableName );
        }

        public override void GetSqlText( StringBuilder builder )
        {
            // Temporary tables live in tempdb, so the OBJECT_ID check prefixes the name with
            // "tempdb.."; for example "#t" is checked as "tempdb..#t".
            builder.AppendLine( "IF OBJECT_ID(N'" + (IsTempTable ? "tempdb.." : string.Empty) + TableName + "', N'U') IS NOT NULL" )
                .AppendLine( "DROP TABLE " + TableName + ";" );
        }

        public override void GetPostgreSqlText( StringBuilder builder )
        {
            builder.Append( "DROP TABLE IF EXISTS " + TableName + " CASCADE;" );
        }

        public override object ExecuteOracle( ExecuteType type )
        {
            // The bare name is used for the cache lookup, the trigger query and the sequence name.
            var namingTableName = Database.Naming.GetTableNameOnly( TableName );

            if ( !TableExistCache.Instance.CheckTableExists( Database, namingTableName ) )
            {
                if ( !IsTempTable )
                {
                    NLogHelper.Log.Warn( string.Format( Texts.TableWasNotFound, namingTableName ) );
                }
                // -2 tells the caller that nothing was dropped because the table was not found;
                // temporary tables skip the warning.
                return -2;
            }

            if ( !IsTempTable )
            {
                // SELRN-7295
                // Удаить триггеры до ф-ии EXECUTE IMMEDIATE, чтоб избежать мутации только
                // для таблиц c триггерами, для остастальных не обязательно.
                var triggerNamesQueryText = $"SELECT DISTINCT NAME FROM ALL_DEPENDENCIES WHERE OWNER = UPPER('{Database.Schema}') AND TYPE = 'TRIGGER' AND REFERENCED_NAME = UPPER('{namingTableName}')";
                var triggerNamesQuery = new RawQuery( Database, triggerNamesQueryText, true );
                var triggerNames = triggerNamesQuery.Get<List<string>>( false );

                foreach ( var triggerName in triggerNames )
                {
                    // Each trigger that depends on the table is dropped by its own statement
                    // before the table itself.
                    Database.ExecuteNonQuery( $"DROP TRIGGER {Field(triggerName)}" );
                }
            }

            var queryText = $"DROP TABLE {TableName} CASCADE CONSTRAINTS";
            
            // Обертка EXECUTE IMMEDIATE позволяет поддержать в линию создание и удаление таблиц 
            // для строковых наборов без создания публичных таблиц в БД
            if ( IsTempTable )
            {
                // For temporary tables the table is truncated and then dropped. SQLCODE -942 is
                // Oracle's "table or view does not exist", so a table that is already gone is
                // ignored, while any other error is raised again.
                queryText = @"
BEGIN
  EXECUTE IMMEDIATE 'TRUNCATE TABLE " + TableName + @"';
  EXECUTE IMMEDIATE '" + queryText + @"';

  EXCEPTION WHEN OTHERS THEN
    IF SQLCODE != -942 THEN
      RAISE;
    END IF;
END;";
            }

            int executeResult = Database.ExecuteNonQuery( queryText );

            if ( IsTempTable || !DropSequence )
            {
                return executeResult;
            }
            
            // The sequence is expected to be named SQ_ plus the bare table name, so table ORDERS
            // gives SQ_ORDERS, and it is dropped only if SEQ lists it. The method still returns
            // the result of the DROP TABLE.
            queryText = $"SELECT COUNT(*) FROM SEQ WHERE SEQUENCE_NAME = 'SQ_{namingTableName}'";
            if ( Convert.ToInt32( Database.ExecuteScalar( queryText ) ) > 0 )
            {
                Database.ExecuteNonQuery( $"DROP SEQUENCE {Field("SQ_" + namingTableName)}" );
            }

            return executeResult;
        }

        public override void GetOracleText( StringBuilder builder )
        {
            builder.AppendLine( "DROP TABLE " + TableName + " CASCADE CONSTRAINTS" );
        }
    }
}
