/*
 * Creates or recreates a PostgreSQL database in a given folder and installs two XML helper
 * functions into it. Process checks the folder, drops the existing database when a drop is asked
 * for or its version is 0, and creates it. It then reconnects, opens a new connection, and runs
 * the scripts for one scalar and one table function.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    using Resources = SelroLia.DOCs.DatabaseToolkit.Properties.Resources;

    public class CreatePostgreSqlDatabaseAction : CreateDatabaseAction
    {
        public CreatePostgreSqlDatabaseAction(DatabaseInfo info, string folder, bool drop)
            : base(info, folder, drop)
        {
        }

        protected override void Process()
        {
            // A missing folder throws before anything is dropped.
            if (!DatabaseInfo.DirectoryExists(Folder, true))
                throw new ApplicationException($"Missing database directory '{Folder}'");

            // Version 0 forces a drop too, so a database without a version is rebuilt even when
            // Drop is false.
            if (Drop || DatabaseInfo.DatabaseVersion == 0)
            {
                Parent.CloseConnection();

                DatabaseInfo.Database.ClearAllPools();
                if (!DatabaseInfo.DropDatabase(CommonLoggerCollection.CreateEmpty()))
                    throw new Exception(string.Format(Resources.IsNotADatabase, DatabaseInfo.Database, "T-FLEX DOCs"));
            }

            PostgreSqlDatabaseGateway.AllowUsePooling = true;
            // A failed create is accepted as long as the database already exists.
            if (!DatabaseInfo.CreateDatabase(Folder) && !DatabaseInfo.Exists)
                throw new Exception(Resources.CreateDatabaseError);

            PostgreSqlDatabaseInfo info = (PostgreSqlDatabaseInfo)DatabaseInfo;
            // Reconnect runs before OpenConnection, so the parent connects to the newly created
            // database.
            DatabaseInfo.Reconnect();
            Parent.OpenConnection(DatabaseServerType.PostgreSql, DatabaseInfo.Server, DatabaseInfo.DatabaseName, DatabaseInfo.User, DatabaseInfo.Password, DatabaseInfo.Port);

            using (DatabaseSession session = new DatabaseSession(Database))
            {
                CreateScalarFunction("f_GetXMLAttributeValue");
                CreateTableFunction("f_GetXMLNodeValues");
            }
        }


        /// <summary>
        /// Version 0 or a drop gives the creating label; otherwise it is the updating label, filled
        /// with the database name.
        /// </summary>
        public override string ToString() => string.Format(DatabaseInfo.DatabaseVersion == 0 || Drop ? Resources.CreatingDataBase : Resources.UpdatingDatabase, DatabaseInfo.DatabaseName);

        private void CreateScalarFunction(string name)
        {
            string query = Repository.GetQuery(Database.DatabaseServer, $"Setup.Programmability.Functions.Scalar.{name}");
            Database.ExecuteNonQuery(query, -1);
        }

        private void CreateTableFunction(string name)
        {
            // Table functions come from the Functions.Table resource path; scalar ones come from
            // Functions.Scalar.
            string query = Repository.GetQuery(Database.DatabaseServer, $"Setup.Programmability.Functions.Table.{name}");
            Database.ExecuteNonQuery(query, -1);
        }
    }
}
