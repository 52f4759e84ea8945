/*
 * Drops a list of tables, one DeleteTableQueryBuilder statement per name, in the order given. The
 * three constructors reduce strings, SystemTable values or DeletedSystemObject values to the same
 * string array, converting enums with EnumToString.
 */
using System.Linq;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteTablesAction : SetupAction
    {
        private string[] _tableNames;
        
        public DeleteTablesAction(params string[] tableNames)
        {
            // A null array leaves _tableNames null, and Run then returns without touching the
            // database. An empty array runs no statements.
            if (tableNames != null)
            {
                _tableNames = tableNames;
            }
        }

        public DeleteTablesAction(params SystemTable[] tableNames)
        {
            if (tableNames != null)
            {
                _tableNames = tableNames.Select(name => name.EnumToString()).ToArray();
            }
        }

        public DeleteTablesAction(params DeletedSystemObject[] tableNames)
        {
            if (tableNames != null)
            {
                _tableNames = tableNames.Select(name => name.EnumToString()).ToArray();
            }
        }

        protected override void Run(DatabaseSession session)
        {
            if (_tableNames == null)
            {
                return;
            }

            foreach (string tableName in _tableNames)
            {
                // Each stored name is passed through Database.GetTableName rather than used as
                // given.
                DeleteTableQueryBuilder queryBuilder = new DeleteTableQueryBuilder(Database.GetTableName(tableName), Database);

                queryBuilder.ExecuteNonQuery(false);
            }
        }

        public override bool Visible
        {
            get
            {
                return false;
            }
        }
    }
}
