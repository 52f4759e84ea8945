/*
 * Creates the PostgreSQL database used by setup and then installs two XML helper functions into it
 * from the query repository. The database is first dropped when a drop is requested or no version
 * is recorded. The order matters: connections are closed before the drop, and the database is
 * created and reconnected before the parent opens its connection. The functions are then run over
 * that new connection.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreatePostgreSqlDatabaseAction : CreateDatabaseAction
    {
        public CreatePostgreSqlDatabaseAction( DatabaseInfo info, string folder, bool drop )
        : base( info, folder, drop )
        {
        }

        protected override void Process()
        {
            // Version 0 also triggers the drop, so a database with no recorded version is rebuilt
            // from scratch.
            if ( Drop || DatabaseInfo.DatabaseVersion == 0 )
            {
                Parent.CloseConnection();
                DatabaseInfo.Database.ClearAllPools();

                if ( !DatabaseInfo.DropDatabase( CommonLoggerCollection.CreateEmpty() ) )
                    throw new InvalidOperationException( string.Format( Strings.Texts.IsNotADatabase, Database, AppInfo.ProductName ) );
            }

            // The pooling option is applied before the create, so connections opened from here on
            // follow the configured setting.
            PostgreSqlDatabaseGateway.AllowUsePooling = ConnectionPoolingOptions.UsePooling;

            // A failed create is accepted when the database already exists; the action throws only
            // when both checks fail.
            if ( !DatabaseInfo.CreateDatabase(null) && !DatabaseInfo.Exists )
                throw new InvalidOperationException( Strings.Texts.CreateDatabaseError );

            // Reconnect points DatabaseInfo at the new database before the parent opens its own
            // connection with the same credentials.
            DatabaseInfo.Reconnect();
            Parent.OpenConnection( DatabaseServerType.PostgreSql, DatabaseInfo.Server, DatabaseInfo.DatabaseName, DatabaseInfo.User, DatabaseInfo.Password, DatabaseInfo.Port );

            // Both functions run through the parent connection that was just opened to the new
            // database. The final true argument is passed to each execution.
            new RawQuery( Database, Repository.GetQuery( DatabaseServer, "Setup.Programmability.Functions.Scalar.f_GetXMLAttributeValue" ), true ).
                ExecuteNonQuery( true );
            new RawQuery( Database, Repository.GetQuery( DatabaseServer, "Setup.Programmability.Functions.Table.f_GetXMLNodeValues" ), true ).
                ExecuteNonQuery( true );
        }

		public override string ActionComment
		{
			get
			{
				return string.Format( DatabaseInfo.DatabaseVersion == 0 || Drop ? Strings.Texts.CreatingDataBase : Strings.Texts.UpdatingDatabase, DatabaseInfo.DatabaseName );
			}
		}
	}
}
