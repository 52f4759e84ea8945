/*
 * Creates one named foreign key on a system table during setup, reading the key definition from
 * the table structure description. Run looks up the table and then the key, and returns without
 * any change if a constraint with that name already exists. Otherwise it builds and executes a
 * single create-key query, passing along the optional no-check setting.
 */
using System;
using System.Data;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Helpers;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    // Использовать внутриние методы нельзя, т.к. часть методов бд не готова в момент запуска action-сов
    public class AddSystemTableForeignKeyAction : SetupAction
    {
        private readonly string _tableCategory;
        private readonly string _tableName;
        private readonly string _keyName;
        private readonly bool _withNoCheck;

        public AddSystemTableForeignKeyAction(SystemTables table, string keyName, bool withNoCheck = false)
            : this(table.EnumToString(), keyName, withNoCheck)
        {
            // This assignment overwrites the category that the chained string constructor set, so
            // the category read from the enum value is the one used.
            _tableCategory = TableCategoryReader.GetTableCategoryName(table);
        }

        public AddSystemTableForeignKeyAction(string table, string keyName, bool withNoCheck = false)
        {
            ArgumentsValidator.ThrowIfStringIsNullOrEmpty(table, nameof(table));
            ArgumentsValidator.ThrowIfStringIsNullOrEmpty(keyName, nameof(keyName));

            _tableCategory = TableCategoryReader.GetTableCategoryName(table);
            _tableName = table;
            _keyName = keyName;
            _withNoCheck = withNoCheck;
        }

        protected override void Run(DatabaseSession session)
        {
            var table = TableInfoReader.Read(Database, _tableName, _tableCategory);
            if (table == null)
                throw new InvalidOperationException("The structure of the table '" + _tableName + "' is not found.");

            var keyInfo = table.ForeignKeys.Find(k => k.Name == _keyName);
            // An unknown key name throws NullReferenceException naming keyInfo, unlike the
            // missing-table case above, which throws InvalidOperationException.
            if (keyInfo == null)
                throw new NullReferenceException(nameof(keyInfo));

            // Existence is tested by constraint name, so once the key exists a rerun of the action
            // makes no change.
            if (DatabaseObjectExistQueries.CheckConstraintExists(Database, table.Name, keyInfo.Name))
                return;

            // _withNoCheck goes straight to the builder; both constructors default it to false.
            var query = new CreateForeignKeyQueryBuilder(table.Name, keyInfo, Database, _withNoCheck);
            // Executed directly as one query, not collected into a Batch as the field action does.
            query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
        }
        public override bool Visible => false;
        public override string ActionComment => string.Format(Strings.Texts.AddSystemTableForeignKeyAction, _keyName, _tableName);
    }
}
