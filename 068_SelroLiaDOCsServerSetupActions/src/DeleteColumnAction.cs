/*
 * Drops one column from a table with DropFieldQueryBuilder. Both names are passed through
 * Database.Naming first, while ActionComment shows the raw names given to the constructor. Visible
 * returns false.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class DeleteColumnAction : SetupAction
    {
        private readonly string _tableName;
        private readonly string _columnName;

        public DeleteColumnAction(string tableName, string columnName)
        {
            _tableName = tableName;
            _columnName = columnName;
        }

        protected override void Run(DatabaseSession session)
        {
	        // The names are mapped through Naming so the statement uses the database's form of
	        // each name. The stored fields keep the originals for the description.
	        var tableName = Database.Naming.GetTableName(_tableName);
	        var columnName = Database.Naming.GetFieldName(_columnName);

	        var query = new DropFieldQueryBuilder(tableName, columnName, Database);
			query.ExecuteNonQuery();
        }

        public override bool Visible
        {
            get { return false; }
        }

        public override string ActionComment
        {
            get { return string.Format(Strings.Texts.DeleteColumnAction, _columnName, _tableName); }
        }
    }
}
