/*
 * Builds a SQLite INSERT from the base class's start and end parts and refuses any request for
 * returned fields.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal sealed class SQLiteInsertQuery<TResult> : InsertQuery<TResult>
    {
        #region Конструкторы

        public SQLiteInsertQuery(Database database, string tableName) : base(database, tableName) { }

        #endregion

        #region Методы

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            // Any returning field throws NotSupportedException("RETURNING") before text is
            // written, so callers cannot ask this query for inserted values.
            if (_returningFields.Count > 0)
            {
                throw new NotSupportedException("RETURNING");
            }

            // The base start part is written first, then the end part, which is the one that
            // receives the context.
            BuildSqlBegin(builder);
            BuildSqlEnd(builder, context);
        }
        #endregion
    }
}
