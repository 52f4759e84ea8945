/*
 * Generates Oracle SELECT SQL and emulates row limits and offsets, since the statement has no
 * LIMIT clause. BuildSql picks one of two strategies. When only a row cap applies, with no
 * ordering, it merges a ROWNUM condition into the WHERE block. Otherwise it wraps the query in an
 * outer SELECT that filters on a ROW_NUMBER() column. GetOracleRownumTerms writes the range
 * condition for either strategy from the shared Offset.
 */
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
    internal sealed class OracleSelectQuery<TResult> : SelectQuery<TResult>
    {
        public OracleSelectQuery(Database database, string tableName, string alias)
            : base(database, tableName, alias)
        {
        }

        /// <summary>
        /// Oracle puts a table alias after the table name with a space, because it does not accept
        /// AS there.
        /// </summary>
        protected override void AppendAlias(StringBuilder builder)
        {
            builder.Append(' ').Append(Alias);
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            bool hasOffsetOrLimit = Top > 0 || Offset > 0;
            // ROWNUM is assigned before ORDER BY runs, so any offset, or ordering before limiting,
            // needs the wrapper. For example, Top 10 with no order and no offset keeps the cheaper
            // inline ROWNUM <= 10.
            bool emulateOffsetOrLimit = hasOffsetOrLimit && (_orderFields.Count > 0 || Offset > 0);
            SelectMode mode = Mode;
            var columns = _fields;

            TermBlock addTermsBlock = null;
            // Without ordering or offset, the limit is added as a raw ROWNUM condition in the WHERE block.
            if (Where.Count > 0 || hasOffsetOrLimit && _orderFields.Count == 0)
            {
                // An existence check needs only one row, so it caps at 1 whatever Top is.
                int realTop = Mode == SelectMode.CheckExistence ? 1 : Top;
                if (realTop > 0 || Offset > 0)
                {
                    if (_orderFields.Count == 0 && !emulateOffsetOrLimit)
                    {
                        var rowNumSqlBuilder = new StringBuilder();
                        GetOracleRownumTerms(rowNumSqlBuilder, "ROWNUM", realTop);

                        addTermsBlock = new TermBlock(this);
                        addTermsBlock.WithRawTerm(rowNumSqlBuilder.ToString());
                    }
                }
            }

            if (emulateOffsetOrLimit)
            {
                // The inner query must return plain rows, so counting is left to the outer SELECT
                // COUNT(*).
                mode = SelectMode.Default;
                if (columns.Count == 0)
                {
                    if (Mode == SelectMode.CountOnly)
                    {
                        builder.AppendLine("SELECT COUNT(*) AS \"COUNT\" FROM (");
                    }
                    else
                    {
                        builder.AppendLine("SELECT * FROM (");
                    }
                }
                else
                {
                    builder.Append("SELECT ");
                    QueryConstructor.BuildFields(
                        builder,
                        columns,
                        f =>
                        {
                            // The outer query can only refer to an aliased inner column by its
                            // alias.
                            if (string.IsNullOrEmpty(f.Alias))
                            {
                                f.BuildSql(builder, false);
                            }
                            else
                            {
                                builder.Append(f.Alias);
                            }
                        });

                    builder.Append("\r\n  FROM (");
                }

                var tempColumns = columns;
                // The row-number column goes into a copy, so the shared _fields list is left
                // unchanged.
                columns = new List<QueryField>(1 + tempColumns.Count);
                columns.AddRange(tempColumns);
                // Without order fields, ORDER BY NULL still gives ROW_NUMBER a valid window.
                columns.Add(new RawField("ROW_NUMBER() OVER (ORDER BY " + (_orderFields.Count > 0 ? string.Join(", ", _orderFields) : "NULL") + ")", "S_ROWNUMBER"));
            }

            BuildFromBlock(
                builder,
                context,
                mode,
                false,
                "(",
                ") ",
                null,
                columns);

            BuildWhereBlock(builder, context, addTermsBlock);
            BuildJoinsBlock(builder, context);
            BuildGroupByBlock(builder);

            // When limiting, the ordering already sits inside ROW_NUMBER, and counts and existence
            // checks need no ordering.
            if (_orderFields.Count > 0 && !hasOffsetOrLimit && Mode != SelectMode.CountOnly && Mode != SelectMode.CheckExistence)
            {
                builder.AppendLine();
                builder.Append(" ORDER BY ");
                builder.Append(string.Join(", ", _orderFields));
            }

            if (emulateOffsetOrLimit)
            {
                builder.AppendLine();
                builder.Append(") WHERE ");
                // Filters the numbered rows. Top 10 with Offset 20 gives "S_ROWNUMBER" <= 30 AND
                // "S_ROWNUMBER" > 20.
                GetOracleRownumTerms(builder, "\"S_ROWNUMBER\"", Top);
            }
        }

        /// <summary>
        /// The upper bound is top plus offset and the lower bound is the offset, joined with AND
        /// when both are positive. When neither is positive, nothing is written.
        /// </summary>
        private void GetOracleRownumTerms(StringBuilder builder, string rownum, int top)
        {
            if (top > 0)
            {
                builder.Append(rownum);
                builder.Append(" <= ");
                builder.Append(top + (Offset > 0 ? Offset : 0));
            }

            if (Offset > 0)
            {
                if (top > 0)
                {
                    builder.Append(" AND ");
                }

                builder.Append(rownum);
                builder.Append(" > ");
                builder.Append(Offset);
            }
        }
    }
}
