/*
 * Creates one named foreign key of a system table from the table's stored definition. Run loads
 * the definition from the repository, looks the key up by exact name, and executes a single
 * create-key query, passing withNoCheck through to the builder.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class AddSystemTableForeignKeyAction : SetupAction
    {
        private string _table;
        private string _keyName;
        private bool _withNoCheck;

        public AddSystemTableForeignKeyAction(SystemTable table, string keyName, bool withNoCheck = false)
        {
            // The enum constructor stores the table as text through EnumToString, so both
            // constructors feed the same resource key.
            _table = table.EnumToString();
            _keyName = keyName;
            _withNoCheck = withNoCheck;
        }

        public AddSystemTableForeignKeyAction(string table, string keyName, bool withNoCheck = false)
        {
            _table = table;
            _keyName = keyName;
            _withNoCheck = withNoCheck;
        }

        protected override void Run(DatabaseSession session)
        {
            TableInfo table = TableInfo.Deserialize(Repository.GetFile(Database.DatabaseServer, Resource + ".tbl"));

            ForeignKeyInfo key = table.ForeignKeys.Find(k => k.Name == _keyName);
            // An unknown key name throws before the database is touched.
            if (key == null)
                throw new NullReferenceException("keyInfo");

            var createKey = new CreateForeignKeyQueryBuilder(table.Name, key, Database, _withNoCheck);
            createKey.ExecuteNonQuery();
        }

        public string Resource => $"Setup.Tables.{_table}";

        public override bool Visible => false;
    }
}
