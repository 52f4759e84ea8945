/*
 * Prepares an Oracle schema user for the system. If the target is already a system database and no
 * drop was asked for, Process only opens a connection as that user. Otherwise it may drop the
 * existing database, then creates it in the folder and connects as the database user. It then runs
 * the repository scripts for five scalar functions and a list of types in one session, which is
 * committed at the end.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    using Resources = SelroLia.DOCs.DatabaseToolkit.Properties.Resources;

    public class CreateOracleUserAction : CreateDatabaseAction
    {
        public CreateOracleUserAction(DatabaseInfo info, string folder, bool drop)
			: base(info, folder, drop)
        {
        }

        protected override void Process()
        {
            // IsDOCsDatabase without Drop leaves existing objects untouched: Process connects and
            // returns.
            if (DatabaseInfo.IsDOCsDatabase && !Drop)
            {
                Parent.OpenConnection(DatabaseServerType.Oracle, DatabaseInfo.Server, null, ((OracleDatabaseInfo)DatabaseInfo).DatabaseUser, ((OracleDatabaseInfo)DatabaseInfo).DatabaseUserPassword, DatabaseInfo.Port);
                return;
            }

            if (Drop && DatabaseInfo.Exists)
            {
                // The parent connection and all pools are released first, so no open connection is
                // left during the drop.
                Parent.CloseConnection();

                DatabaseInfo.Database.ClearAllPools();
                // A failed drop or create throws the IsNotADatabase message, formatted with the
                // database and the product name.
                if (!DatabaseInfo.DropDatabase(Common.Log.CommonLoggerCollection.CreateEmpty()))
                    throw new Exception(string.Format(Resources.IsNotADatabase, DatabaseInfo.Database, "T-FLEX DOCs"));
            }

            if (!DatabaseInfo.CreateDatabase(Folder))
                throw new Exception(string.Format(Resources.IsNotADatabase, DatabaseInfo.Database, "T-FLEX DOCs"));

            // The remaining scripts run through this connection, as the database user.
            Parent.OpenConnection(DatabaseServerType.Oracle, DatabaseInfo.Server, null, ((OracleDatabaseInfo)DatabaseInfo).DatabaseUser, ((OracleDatabaseInfo)DatabaseInfo).DatabaseUserPassword, DatabaseInfo.Port);

            using (DatabaseSession session = new DatabaseSession(Database))
            {
                #region CreateScalarFunction
                CreateScalarFunction("f_is_ObjectPresent");
				CreateScalarFunction("f_nocons");
				CreateScalarFunction("f_nodefault");
				CreateScalarFunction("f_noind");
				CreateScalarFunction("newid");
				#endregion
				
				#region CreateType
				// Keep this order when adding types: scripts run as listed, and a type whose
				// script refers to another type needs that type created earlier.
				CreateType("T_ACCESSUSERKEY");
				CreateType("T_FULLACCESSRIGHT");
				CreateType("T_TABLEACCESSUSERKEYS");
				CreateType("T_TABLEFULLACCESSRIGHTS");
				CreateType("T_CLASSUNIQUEINDEX");
				CreateType("T_CLASSUNIQUEINDEXES");
				CreateType("T_CLASSSTAGE");
				CreateType("T_CLASSSTAGES");
				CreateType("T_ACCESSOBJECT");
				CreateType("T_ACCESSOBJECTS");
				CreateType("T_ACCESSSTAGE");
				CreateType("T_ACCESSSTAGES");
				CreateType("T_NUMBERS2");
				CreateType("T_TABLENUMBERS");
				CreateType("T_TABLENUMBERS2");
				CreateType("T_OBJECTACCESS");
				CreateType("T_TABLEOBJECTACCESS");
				CreateType("T_STAGEUSER");
				CreateType("T_TABLESTAGEUSERS");
				CreateType("T_ACCESSOBJECTUSER");
				CreateType("T_TABLEACCESSOBJECTUSERS");
				CreateType("T_CLASSSCHEMESTAGE");
				CreateType("T_TABLECLASSSCHEMESTAGES");
				CreateType("T_CLASSINDEX");
				CreateType("T_TABLECLASSINDEXES");
				CreateType("T_USERNAME");
				CreateType("T_TABLEUSERNAMES");
				CreateType("T_OBJECTCOMPLEXPARENT");
				CreateType("T_TABLEOBJECTCOMPLPARS");
				CreateType("T_USERLOGIN");
				CreateType("T_USERLOGINS");
				#endregion
				
				session.Commit();
            }
        }

        private void CreateScalarFunction(string name)
        {
            // For example, newid reads Setup.Programmability.Functions.Scalar.newid for the
            // current server type.
            Database.ExecuteNonQuery(Repository.GetQuery(Database.DatabaseServer, string.Format("Setup.Programmability.Functions.Scalar.{0}", name)));
        }

        private void CreateType(string name)
        {
            Database.ExecuteNonQuery(Repository.GetQuery(Database.DatabaseServer, string.Format("Setup.Types.{0}", name)));
        }

        public override string ToString()
        {
            // Version 0 or a drop gives the creating label; otherwise the label reads as an
            // update, followed by the user name.
            return (DatabaseInfo.DatabaseVersion == 0 || Drop ? Resources.CreatingUser : Resources.UpdatingUser) + " " + ((OracleDatabaseInfo)DatabaseInfo).DatabaseUser;
        }
    }
}
