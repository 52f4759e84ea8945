/*
 * Produces a SQL Server CREATE INDEX statement guarded by an IF NOT EXISTS lookup of the index
 * name in sys.indexes, so running the script again skips the creation. CreateIndexField makes the
 * base class collect SqlServerIndexField entries. BuildSql writes the optional UNIQUE and
 * CLUSTERED keywords, then the key column list by calling each field's own BuildSql, then an
 * optional INCLUDE list.
 */
using System;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerCreateIndexQuery : CreateIndexQuery
    {
        public SqlServerCreateIndexQuery(Database database, string tableName, string indexName)
            : base(database, tableName, indexName)
        { }

        protected override IndexField CreateIndexField(string name, SortOrder sortOrder, bool nullsLast)
        {
            return new SqlServerIndexField(name, sortOrder, nullsLast);
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            // At least one key column is required; an empty list throws ArgumentNullException
            // naming Fields.
            if (_fields.Count == 0)
            {
                throw new ArgumentNullException(nameof(Fields));
            }

            // The lookup compares against the name from GetClearName, with single quotes doubled
            // because it sits inside a string literal. The CREATE statement uses IndexName exactly
            // as stored.
            var clearName = Database.Naming.GetClearName(IndexName)?.Replace("'", "''");
            builder.AppendFormat("IF NOT EXISTS(SELECT [object_id] FROM [sys].[indexes] WHERE [name] = '").Append(clearName).Append("')\r\n")
                .Append("CREATE");
            if (Unique)
            {
                builder.Append(" UNIQUE");
            }
            if (Clustered)
            {
                builder.Append(" CLUSTERED");
            }

            builder.Append(" INDEX ").Append(IndexName).Append(" ON ").Append(TableName).Append(" (\r\n    ");
            // The first field is written without a separator and each later one is preceded by ",
            // ", giving for example "(\r\n    A, B)".
            _fields[0].BuildSql(builder);
            for (var i = 1; i < _fields.Count; i++)
            {
                builder.Append(", ");
                _fields[i].BuildSql(builder);
            }

            builder.Append(')');
            if (_includingFields.Count > 0)
            {
                // Included columns are appended exactly as stored, comma-separated in the same way
                // as the key columns.
                builder.AppendFormat("\r\n    INCLUDE (\r\n    ").Append(_includingFields[0]);
                for (var i = 1; i < _includingFields.Count; i++)
                {
                    builder.Append(", ").Append(_includingFields[i]);
                }
                builder.Append(')');
            }
        }
    }
}
