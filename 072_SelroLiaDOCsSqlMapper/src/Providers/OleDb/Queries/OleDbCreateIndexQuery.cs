/*
 * Builds CREATE INDEX statements for OLE DB databases. The base query collects the fields, and
 * this class makes each one an OleDbIndexField, which writes its own SQL into the shared builder.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal class OleDbCreateIndexQuery : CreateIndexQuery
    {
        public OleDbCreateIndexQuery(Database database, string tableName, string indexName)
            : base(database, tableName, indexName)
        {
        }

        /// <summary>
        /// Called by the base query for each added field, so every entry in _fields is an
        /// OleDbIndexField.
        /// </summary>
        protected override IndexField CreateIndexField(string name, SortOrder sortOrder, bool nullsLast)
        {
            return new OleDbIndexField(name, sortOrder, nullsLast);
        }

        /// <summary>
        /// CREATE [UNIQUE] INDEX name ON table (fields); Access has no clustered or included
        /// columns, so those settings are not written.
        /// </summary>
        internal override void BuildSql(System.Text.StringBuilder builder, SqlContext context)
        {
            // An index with no fields is rejected with ArgumentNullException, even though the
            // collection itself is not null.
            if (_fields.Count == 0)
            {
                throw new System.ArgumentNullException(nameof(Fields));
            }

            builder.Append("CREATE");
            if (Unique)
            {
                builder.Append(" UNIQUE");
            }

            builder.Append(" INDEX ").Append(IndexName).Append(" ON ").Append(TableName).Append(" (");
            // Fields are joined by ", " in the order they were added. For example, with index IX1
            // on T1 and two unique fields, the text becomes CREATE UNIQUE INDEX IX1 ON T1 (A, B),
            // where each field writes its own part.
            for (var i = 0; i < _fields.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(", ");
                }
                _fields[i].BuildSql(builder);
            }
            builder.Append(')');
        }
    }
}
