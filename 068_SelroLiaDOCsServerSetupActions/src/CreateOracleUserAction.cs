/*
 * Prepares the Oracle user (schema) that setup works in, and leaves the parent setup connected as
 * that user. Process either keeps an existing product database or drops it when asked and creates
 * it anew. Each path that does not throw ends by opening the parent connection with the Oracle
 * user's own credentials. ActionComment builds the matching progress text.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerSetup.Actions;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateOracleUserAction : CreateDatabaseAction
    {
        public CreateOracleUserAction( DatabaseInfo info, string folder, bool drop )
            : base( info, folder, drop )
        {
        }

        protected override void Process()
        {
            // With no drop requested, an existing product database is kept as it is: only the
            // connection is switched, and the create step is skipped.
            if ( DatabaseInfo.IsDOCsDatabase && !Drop )
			{
				var dbInfo = (OracleDatabaseInfo) DatabaseInfo;

                Parent.OpenConnection( DatabaseServerType.Oracle, DatabaseInfo.Server, null, dbInfo.DatabaseUser, dbInfo.DatabaseUserPassword, DatabaseInfo.Port );
                return;
            }
            else
            {
                if ( Drop && DatabaseInfo.Exists )
                {
                    // The parent connection and the pooled connections are released before the
                    // drop, so no open session still holds the user being dropped.
                    Parent.CloseConnection();
                    DatabaseInfo.Database.ClearAllPools();

                    if ( !DatabaseInfo.DropDatabase( CommonLoggerCollection.CreateEmpty() ) )
                        throw new Exception( string.Format( Strings.Texts.IsNotADatabase, DatabaseInfo.Database, AppInfo.ProductName ) );
                }

                // This is reached both after a drop and when no product database exists yet. A
                // failed create reports the same message as a failed drop.
                if ( !DatabaseInfo.CreateDatabase( null ) )
                    throw new Exception( string.Format( Strings.Texts.IsNotADatabase, DatabaseInfo.Database, AppInfo.ProductName ) );
            }



            var info = (OracleDatabaseInfo) DatabaseInfo;
            Parent.OpenConnection( DatabaseServerType.Oracle, DatabaseInfo.Server, null, info.DatabaseUser, info.DatabaseUserPassword, DatabaseInfo.Port );
        }

        public override string ActionComment
        {
            get
            {
                // Version 0 or a drop gives the creating text, otherwise the updating text. For
                // example, version 0 with user X gives CreatingUser + " X".
                return ( DatabaseInfo.DatabaseVersion == 0 || Drop ?
                    Strings.Texts.CreatingUser :
                    Strings.Texts.UpdatingUser ) +
                    " " + ( (OracleDatabaseInfo) DatabaseInfo ).DatabaseUser;
            }
        }
    }
}
