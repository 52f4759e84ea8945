using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    /// <summary>
    /// Uses OLE DB index fields when building a CREATE INDEX statement.
    /// </summary>
    internal class OleDbCreateIndexQuery : CreateIndexQuery
    {
        public OleDbCreateIndexQuery(Database database, string tableName, string indexName)
            : base(database, tableName, indexName)
        {
        }

        protected override IndexField CreateIndexField(string name, SortOrder sortOrder, bool nullsLast)
        {
            return new OleDbIndexField(name, sortOrder, nullsLast);
        }
    }
}
