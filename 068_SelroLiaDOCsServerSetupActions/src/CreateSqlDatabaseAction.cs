/*
 * Creates the SQL Server database in the given data folder, optionally dropping the existing one
 * first, and finishes with the parent setup connected to it. The folder is checked up front. The
 * drop path releases all connections and reconnects to master before the create. ActionComment
 * reports creating, replacing or updating.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerSetup.Actions;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class CreateSqlDatabaseAction : CreateDatabaseAction
	{
		public CreateSqlDatabaseAction( DatabaseInfo info, string folder, bool drop )
		: base( info, folder, drop )
		{
		}

		protected override void Process()
		{
			// The folder is checked before anything is dropped, so a bad path fails without losing
			// the existing database.
			if ( !DatabaseInfo.DirectoryExists( Folder, true ) )
				throw new InvalidOperationException( Strings.Texts.ErrorDirectoryNotExists + " : '" + Folder + "'" );

			if ( Drop )
			{
				Parent.CloseConnection();
                DatabaseInfo.Database.ClearAllPools();

                if ( !DatabaseInfo.DropDatabase(CommonLoggerCollection.CreateEmpty()) )
					throw new Exception( string.Format( Strings.Texts.IsNotADatabase, DatabaseInfo.Database.DatabaseName, AppInfo.ProductName ) );

				// Within this using block DatabaseName is held at null while the reconnect goes to
				// master, because the named database no longer exists after the drop.
				using ( new FixValue<string>( DatabaseInfo, nameof( DatabaseInfo.DatabaseName ), null, true ) )
				{
					DatabaseInfo.Reconnect( DatabaseInfo.Server, DatabaseInfo.User, DatabaseInfo.Password, "master", DatabaseInfo.Port );
				}
			}

			if ( !DatabaseInfo.CreateDatabase( Folder ) )
				throw new Exception( string.Format( Strings.Texts.IsNotADatabase, DatabaseInfo.Database, AppInfo.ProductName ) );

			Parent.OpenConnection( DatabaseServerType.SqlServer, DatabaseInfo.Server, DatabaseInfo.DatabaseName, DatabaseInfo.User, DatabaseInfo.Password, DatabaseInfo.Port );
		}

		public override string ActionComment
		{
			get
			{
				// Version 0 takes precedence over Drop, so a new database reads as creating even
				// when a drop was requested.
				if ( DatabaseInfo.DatabaseVersion == 0 )
					return string.Format( Strings.Texts.CreatingDataBase, DatabaseInfo.DatabaseName );

				return Drop ?
					string.Format( Strings.Texts.ReplacingDatabase, DatabaseInfo.DatabaseName ) :
					string.Format( Strings.Texts.UpdatingDatabase, DatabaseInfo.DatabaseName );
			}
		}
	}
}
