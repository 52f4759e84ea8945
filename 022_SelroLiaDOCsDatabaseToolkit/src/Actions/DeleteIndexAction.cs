/*
 * Drops one index from a table through DeleteIndexQueryBuilder, passing the isUnique flag along
 * with the table and index names for the builder to use.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteIndexAction : SetupAction
    {
        private string _tableName;
        private string _indexName;
        private bool _isUnique;

        public DeleteIndexAction(string tableName, string indexName, bool isUnique)
        {
            _tableName = tableName;
            _indexName = indexName;
            _isUnique = isUnique;
        }

        protected override void Run(DatabaseSession session)
        {
            new DeleteIndexQueryBuilder(_tableName, _indexName, _isUnique, Database).ExecuteNonQuery();
        }

        public override bool Visible
        {
            get { return false; }
        }
    }
}
