/*
 * Sets up a SQL Server database for the toolkit. When Drop is set, it first drops the existing
 * database and reconnects to "master", since the target database is gone. It then creates the
 * database in Folder and reopens the parent's connection on it. ToString describes the action as
 * creating, replacing or updating depending on the version and the Drop flag.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseToolkit.Actions;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    using Resources = SelroLia.DOCs.DatabaseToolkit.Properties.Resources;

    public class CreateSqlDatabaseAction : CreateDatabaseAction
    {
        public CreateSqlDatabaseAction(DatabaseInfo info, string folder, bool drop) : base(info, folder, drop) { }

        protected override void Process()
        {
            // The folder must already exist. No attempt is made to create it, and a missing folder
            // stops the action before anything is dropped.
            if (!DatabaseInfo.DirectoryExists(Folder, true))
                throw new ApplicationException(string.Format("{0} : '{1}'", Resources.ErrorDirectoryNotExists, Folder));
            if (Drop)
            {
                // The parent connection is closed and the pools are cleared before the drop, so no
                // open or pooled connection still holds the database.
                Parent.CloseConnection();
                DatabaseInfo.Database.ClearAllPools();
                // A drop that returns false is reported as an error with the database name, and
                // nothing is created afterwards.
                if (!DatabaseInfo.DropDatabase(Common.Log.CommonLoggerCollection.CreateEmpty()))
                    throw new Exception(string.Format(Resources.IsNotADatabase,
                        DatabaseInfo.Database.DatabaseName, "T-FLEX DOCs"));

                // The reconnect to "master" runs inside a FixValue scope on the DatabaseName
                // property with a null value, and that scope is disposed right after the
                // reconnect.
                using (new FixValue<string>(DatabaseInfo, "DatabaseName", null, true))
                {
                    DatabaseInfo.Reconnect(DatabaseInfo.Server, DatabaseInfo.User, DatabaseInfo.Password, "master",
                     DatabaseInfo.Port);
                }
            }
            // The database is created in Folder whether or not a drop happened. A false result
            // aborts the action before the parent connection is reopened.
            if (!DatabaseInfo.CreateDatabase(Folder))
                throw new Exception(string.Format(Resources.IsNotADatabase,
                               DatabaseInfo.Database, "T-FLEX DOCs"));
            // The parent connection is reopened as SQL Server on the new database, using the same
            // server, user, password and port.
            Parent.OpenConnection(DatabaseServerType.SqlServer, DatabaseInfo.Server, DatabaseInfo.DatabaseName, DatabaseInfo.User, DatabaseInfo.Password, DatabaseInfo.Port);
        }

        public override string ToString()
        {
            // A version of 0 reads as a fresh creation, whatever Drop says. For example, version 5
            // with Drop false gives the UpdatingDatabase text.
            if (DatabaseInfo.DatabaseVersion == 0)
            {
                return string.Format(Resources.CreatingDataBase, DatabaseInfo.DatabaseName);
            }
            if (Drop)
            {
                return string.Format(Resources.ReplacingDatabase, DatabaseInfo.DatabaseName);
            }
            else
            {
                return string.Format(Resources.UpdatingDatabase, DatabaseInfo.DatabaseName);
            }
        }
    }
}
