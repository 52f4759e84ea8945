/*
 * Builds a SQLite SELECT from the base class's select, join, where and group by parts, then adds
 * ORDER BY and a LIMIT/OFFSET tail.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal sealed class SQLiteSelectQuery<TResult> : SelectQuery<TResult>
    {
        #region Конструкторы

        public SQLiteSelectQuery(Database database, string tableName, string alias) : base(database, tableName, alias) { }

		#endregion

		#region Методы

		//
		// SQL запросы в SQLite
		//

		internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            // SELECT
            BuildFromBlock(builder, context, Mode, false, "(", ") ", null, null);

            // JOIN's
            BuildJoinsBlock(builder, context);

            // WHERE
            BuildWhereBlock(builder, context);

            // GROUP BY
            BuildGroupByBlock(builder);

            // ORDER BY
            if (_orderFields.Count > 0 && Mode == SelectMode.Default)
            {
                // ORDER BY is written only in the default select mode and only when order fields
                // exist.
                BuildOrderByBlock(builder);
            }

            if (Top > 0)
            {
                // Top becomes LIMIT, and OFFSET is written only after it, so an Offset without a
                // positive Top is not written. For example, Top 10 and Offset 20 give "LIMIT 10
                // OFFSET 20".
                builder.Append("\r\n  LIMIT ").Append(Top);

                if (Offset > 0)
                {
                    builder.Append(" OFFSET ").Append(Offset);
                }
            }
        }
        #endregion
    }
}
