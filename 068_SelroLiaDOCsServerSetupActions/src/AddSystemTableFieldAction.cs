/*
 * Adds one column to a system table during setup, taking the column's definition from the table
 * structure description rather than from the caller. The constructors reduce their arguments to a
 * table name, a field name and a table category. Run wraps the work so that a failure is logged
 * with the table and field before it is rethrown. The column and, while CreateIndexes is on, every
 * index that includes it are sent in one batch. Afterwards a shared column-existence cache is
 * marked, and a rollback hook removes that mark again.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Helpers;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using ArgumentsValidator = SelroLia.DOCs.DatabaseObjects.Gateways.ArgumentsValidator;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    // Использовать внутриние методы нельзя, т.к. часть методов бд не готова в момент запуска action-сов
    public class AddSystemTableFieldAction : SetupAction
    {
        /// <summary>
        /// Static, so every instance shares it. It is consulted to skip existing columns and
        /// updated after a successful add.
        /// </summary>
        private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;
        private readonly string _tableCategory;
        private readonly string _tableName;
        private readonly string _fieldName;
        private readonly bool _skipIfExists;
        private readonly string _defaultValue;

        /// <summary>
        /// Chains to the string constructor, which already sets _tableCategory from the name. This
        /// body then overwrites it with the category read from the enum value, so the enum's
        /// category wins. The two other typed constructors below do the same.
        /// </summary>
        public AddSystemTableFieldAction(Enum table, string fieldName, bool skipIfExists = true, string defaultValue = null)
            : this(table.EnumToString(), fieldName, skipIfExists, defaultValue)
        {
            _tableCategory = TableCategoryReader.GetTableCategoryName(table);
        }

        public AddSystemTableFieldAction(Enum table, Enum field, bool skipIfExists = true, string defaultValue = null)
            : this(table.EnumToString(), field.EnumToString(), skipIfExists, defaultValue)
        {
            _tableCategory = TableCategoryReader.GetTableCategoryName(table);
        }

        public AddSystemTableFieldAction(SystemTables table, string fieldName, bool skipIfExists = true, string defaultValue = null)
            : this(table.EnumToString(), fieldName, skipIfExists, defaultValue)
        {
            _tableCategory = TableCategoryReader.GetTableCategoryName(table);
        }

        /// <summary>
        /// True by default. Setting it to false adds only the column and leaves any index on it
        /// uncreated.
        /// </summary>
        public bool CreateIndexes { get; set; } = true;

        /// <summary>
        /// A null or empty table or field name is rejected here, before anything reaches the
        /// database.
        /// </summary>
        public AddSystemTableFieldAction(string table, string fieldName, bool skipIfExists = true, string defaultValue = null)
        {
            ArgumentsValidator.ThrowIfStringIsNullOrEmpty(table, nameof(table));
            ArgumentsValidator.ThrowIfStringIsNullOrEmpty(fieldName, nameof(fieldName));

            _tableCategory = TableCategoryReader.GetTableCategoryName(table);
            _tableName = table;
            _fieldName = fieldName;
            _skipIfExists = skipIfExists;
            _defaultValue = defaultValue;
        }

        protected override void Run(DatabaseSession session)
        {
            try
            {
                AddSystemTableField();
            }
            catch
            {
                // The bare throw keeps the original exception propagating, while the log records
                // which table and field failed and whether skipping was on.
                var message = $"{nameof(AddSystemTableField)} exception: Table name: {_tableName}; Field name: {_fieldName}; Skip if exists: {_skipIfExists}";
                DatabaseAction.ActionLogger.Error(message);
                throw;
            }
        }

        private void AddSystemTableField()
        {
            // With skipIfExists false the existence check is not made at all, and the ALTER is
            // sent even if the column is already present.
            if (_skipIfExists && _columnsCache.CheckColumnExists(Database, _tableName, _fieldName, true))
                return;

            var table = TableInfoReader.Read(Database, _tableName, _tableCategory);
            if (table == null)
                throw new InvalidOperationException("The structure of the table '" + _tableName + "' is not found.");

            // Field names are compared with ==, so the match is exact and case-sensitive. A name
            // that is missing from the structure description raises an error.
            var field = table.Fields.Find(f => f.Name == _fieldName);
            if (field == null)
                throw new InvalidOperationException(string.Format(Strings.Texts.ResourceSystemFieldNotFound, _fieldName, _tableName));

            var batch = new Batch(Database);

            var query = new AlterFieldQueryBuilder(table.Name, field, Database) { Add = true };
            // A null value leaves the query's default untouched; any other string, even an empty
            // one, is passed to the query.
            if (_defaultValue != null)
                query.DefaultValue = _defaultValue;

            batch.AddQuery(query);

            if (CreateIndexes)
            {
                foreach (var index in table.Indexes)
                {
                    // Every index that lists the new column is created, even when it also covers
                    // other columns. SkipCreateIfIndexExists lets a rerun pass when such an index
                    // already exists.
                    if (index.Fields.Any(f => f.FieldName == _fieldName))
                    {
                        var queryIndex = CreateIndexQueryBuilder.Create(table, index, Database);
                        queryIndex.SkipCreateIfIndexExists = true;
                        batch.AddQuery(queryIndex);
                    }
                }
            }

            batch.Execute();
            // The cache is marked only after the batch has executed, so a failed batch leaves the
            // cache unchanged.
            _columnsCache.SetColumnExists(Database, _tableName, _fieldName, true);
            // If the transaction rolls back, the added column is undone, so the cache entry is
            // removed to keep it from reporting a column that no longer exists.
            Database.AddAfterRollbackAction(() => _columnsCache.RemoveColumn(Database, _tableName, _fieldName));
        }

        public override bool Visible => false;
        public override string ActionComment => string.Format(Strings.Texts.AddSystemTableFieldAction, _fieldName, _tableName);
    }
}
