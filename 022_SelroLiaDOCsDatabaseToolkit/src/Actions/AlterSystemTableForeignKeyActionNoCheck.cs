/*
 * Alters one named foreign key of a system table on SQL Server, after checking that the key exists
 * in the table's stored definition. The Platform attribute excludes Oracle and PostgreSQL, and Run
 * also rejects any server other than SQL Server at run time. Only the table name and the key name
 * are passed to the alter builder.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    [Platform(~(Common.DatabaseEngine.Oracle | Common.DatabaseEngine.PostgreSql))]
    public class AlterSystemTableForeignKeyActionNoCheck : SetupAction
    {
        private string _table;
        private string _keyName;

        internal AlterSystemTableForeignKeyActionNoCheck(SystemTable table, string keyName)
        {
            // Unlike the other actions here, this constructor uses ToString, not EnumToString, to
            // turn the enum into the resource name.
            _table = table.ToString();
            _keyName = keyName;
        }

        internal AlterSystemTableForeignKeyActionNoCheck(string table, string keyName)
        {
            _table = table;
            _keyName = keyName;
        }

        protected override void Run(DatabaseSession session)
        {
            // The exception message carries the actual server type.
            if (session.Database.DatabaseServer != DatabaseServerType.SqlServer)
                throw new PlatformNotSupportedException($"{session.Database.DatabaseServer}");

            TableInfo table = TableInfo.Deserialize(Repository.GetFile(Database.DatabaseServer, Resource + ".tbl"));

            ForeignKeyInfo key = table.ForeignKeys.Find(k => k.Name == _keyName);
            // A key missing from the definition throws before any ALTER is sent.
            if (key == null)
                throw new NullReferenceException("keyInfo");

            var createKey = new AlterForeignKeyQueryBuilder(Database, table.Name, key.Name);
            createKey.ExecuteNonQuery();
        }

        public string Resource { get { return $"Setup.Tables.{_table}"; } }

        public override bool Visible => false;
    }
}
