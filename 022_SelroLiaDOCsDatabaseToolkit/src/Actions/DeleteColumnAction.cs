/*
 * Drops one column from a table by running DeleteFieldQueryBuilder with the table and column names
 * given at construction. Visible is always false.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteColumnAction : SetupAction
    {
        private string _tableName;
        private string _columnName;

        public DeleteColumnAction(string tableName, string columnName)
        {
            _tableName = tableName;
            _columnName = columnName;
        }

        protected override void Run(DatabaseSession session)
        {
            new DeleteFieldQueryBuilder(_tableName, _columnName, Database).ExecuteNonQuery();
        }

        public override bool Visible
        {
            get { return false; }
        }
    }
}
