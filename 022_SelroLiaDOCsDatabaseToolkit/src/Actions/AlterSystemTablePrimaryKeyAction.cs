/*
 * Replaces the primary key of a system table with the one described in its table definition
 * resource. Run loads a serialized TableInfo for the current server from the repository and, when
 * asked, checks that the table exists. It then builds the new key and, if one is built, drops the
 * old key named in the definition before creating the new one.
 */
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.CustomAttributes;
using SelroLia.DOCs.Common.Extensions;
using System;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    /// <summary>
    /// Drops the original primary key of a system table and creates a new one.
    /// Throws <see cref="PlatformNotSupportedException"/> on other database servers.
    /// </summary>
    [Platform(Common.DatabaseEngine.Oracle | Common.DatabaseEngine.PostgreSql)]
    public class AlterSystemTablePrimaryKeyAction : SetupAction
    {
        /// <summary>
        /// The enum value is turned into its table name, which then also drives the resource path.
        /// </summary>
        public AlterSystemTablePrimaryKeyAction(SystemTable table)
            : this(AdvancedEnumsExtensions.EnumToString(table))
        {
        }

        public AlterSystemTablePrimaryKeyAction(string table)
        {
            TableName = table;
        }

        public bool CheckTableExistance { get; set; }
        /// <summary>
        /// For the table name Classes this gives "Setup.Tables.Classes", and Run appends ".tbl"
        /// when it reads the file.
        /// </summary>
        public string Resource { get { return string.Format("Setup.Tables.{0}", TableName); } }

        public string TableName { get; private set; }

        protected override void Run(DatabaseSession session)
        {
            // Run continues only on SQL Server; any other server raises
            // PlatformNotSupportedException carrying the server type.
            if (session.Database.DatabaseServer != DatabaseServerType.SqlServer)
            {
                throw new PlatformNotSupportedException(string.Format("{0}", session.Database.DatabaseServer));
            }
            var tinfo = TableInfo.Deserialize(Repository.GetFile(
                Database.DatabaseServer,
                Resource + ".tbl"));

            if (CheckTableExistance && !TableExistsQuery.TableExists(tinfo.Name, Database,
                RDBMSItemType.IsTable))
            {
                throw new Exception(string.Format(Properties.Resources.SystemTableNotFound, tinfo.Name));
            }

            // A null key leaves the table untouched. The drop comes first because a table can hold
            // only one primary key.
            PrimaryKey key = tinfo.BuildPrimaryKey(session);
            if (key != null)
            {
                // удаляем старый первичный ключ
                new DeletePrimaryKeyQueryBuilder(TableName, tinfo.PrimaryKey, Database).ExecuteNonQuery();
                // создаем новый первичный ключ
                CreatePrimaryKeyQueryBuilder.Create(Database, TableName, key.KeyName, key.Fields).ExecuteNonQuery();
            }
        }

        public override bool Visible
        {
            get { return false; }
        }
    }
}
