/*
 * Builds the SQLite CREATE INDEX statement for a table. It writes IF NOT EXISTS, so SQLite skips
 * the statement when the index already exists. Fields added through the base query are created as
 * SQLiteIndexField by CreateIndexField, and BuildSql has each field write its own column text.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using CreateIndexQuery = SelroLia.DOCs.SqlMapper.Queries.CreateIndexQuery;
using IndexField = SelroLia.DOCs.SqlMapper.Queries.IndexField;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal sealed class SQLiteCreateIndexQuery : CreateIndexQuery
    {
        #region Конструкторы

        public SQLiteCreateIndexQuery(Database database, string tableName, string indexName) : base(database, tableName, indexName) { }

        #endregion

        #region Методы

        // -------------------------------------------------------------------------------------------------------------
        protected override IndexField CreateIndexField(string name, SortOrder sortOrder, bool nullsLast)
        {
            // Returning the SQLite field type means every entry in _fields writes SQLite column
            // text when BuildSql runs.
            return new SQLiteIndexField(name, sortOrder, nullsLast);
        }
        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            // An index needs at least one column, so an empty field list throws before any text is
            // written to the builder.
            if (_fields.Count == 0)
            {
                throw new ArgumentNullException("Fields");
            }

            // CREATE [UNIQUE] INDEX IF NOT EXISTS;

            builder.Append("CREATE");

            if (Unique)
                builder.Append(" UNIQUE");

            builder.Append(" INDEX IF NOT EXISTS ").Append(IndexName).Append(" ON ").Append(TableName).Append(" (\r\n    ");

            // The first field is written without a separator and each later one gets ", " before
            // it. For example, fields A and B give "(\r\n    A, B)".
            _fields[0].BuildSql(builder);

            for (int i = 1; i < _fields.Count; i++)
            {
                builder.Append(", ");

                _fields[i].BuildSql(builder);
            }

            builder.Append(')');
        }
        #endregion
    }
}
