/*
 * Adds one named field of a system table to the live database, taking the field's definition and
 * the indexes that cover it from the table's stored definition. Run may return early if the field
 * already exists. Otherwise it loads the definition from the repository resource and finds the
 * field by exact name. It then executes a single batch that adds the field and creates each index
 * that includes it.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class AddSystemTableFieldAction : SetupAction
    {
        private string _table;
        private string _fieldName;
        private bool _checkExistance;

        public AddSystemTableFieldAction(SystemTable table, string fieldName, bool checkExistance = false)
        {
            _table = table.EnumToString();
            _fieldName = fieldName;
            _checkExistance = checkExistance;
        }

        public AddSystemTableFieldAction(string table, string fieldName, bool checkExistance = false)
        {
            _table = table;
            _fieldName = fieldName;
            _checkExistance = checkExistance;
        }

        protected override void Run(DatabaseSession session)
        {
            // With checkExistance set, an existing field makes the action a no-op; otherwise the
            // add still goes ahead, with the builder's CheckExists flag set either way.
            if (_checkExistance && FieldExistsQuery.GetExistingFieldName(_table, _fieldName, Database) != null)
                return;

            TableInfo table = TableInfo.Deserialize(Repository.GetFile(Database.DatabaseServer, Resource + ".tbl"));

            FieldInfo field = table.Fields.Find(f => f.Name == _fieldName);
            // A field name absent from the definition throws before any query runs.
            if (field == null)
                throw new NullReferenceException("fieldInfo");

            Batch batch = new Batch(Database);

            ModifyFieldQueryBuilder addField = new ModifyFieldQueryBuilder(table, field, Database)
            {
                Add = true,
                CheckExists = true
            };
            batch.AddQuery(addField);

            foreach (IndexInfo index in table.Indexes)
            {
                // Only indexes listing the new field are queued, and each is marked to skip
                // creation if it already exists.
                if (index.Fields.Any(f => f.FieldName == _fieldName))
                {
                    CreateIndexQueryBuilder createIndex = CreateIndexQueryBuilder.Create(table, index, Database);
                    createIndex.SkipCreateIfIndexExists = true;
                    batch.AddQuery(createIndex);
                }
            }

            batch.Execute();
        }

        /// <summary>
        /// Run appends .tbl to this key; for example, table Users reads Setup.Tables.Users.tbl.
        /// </summary>
        public string Resource => $"Setup.Tables.{_table}";

        public override bool Visible => false;
    }
}
