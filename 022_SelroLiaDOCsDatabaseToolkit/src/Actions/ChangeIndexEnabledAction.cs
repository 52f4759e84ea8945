/*
 * Enables or disables one table index by running DisableIndexQuery with the stored table name,
 * index name and flag. The flag is passed straight through, so the query decides which of the two
 * it does.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class ChangeIndexEnabledAction : DatabaseAction
    {
        private string _tableName;
        private string _indexName;
        private bool _isEnabled;

        public ChangeIndexEnabledAction(string tableName, string indexName, bool isEnabled)
        {
            _tableName = tableName;
            _indexName = indexName;
            _isEnabled = isEnabled;
        }

        protected override void Run(DatabaseSession session)
        {
            new DisableIndexQuery(_tableName, _indexName, _isEnabled, Database).ExecuteNonQuery();
        }

        public override bool Visible
        {
            get { return false; }
        }
    }
}
