/*
 * Builds an OleDb SELECT by writing the shared blocks in SQL order: FROM, joins, WHERE and GROUP
 * BY. ORDER BY follows only when sort fields exist and the mode is Default. Any positive Offset is
 * refused.
 */
using System;
using System.Data;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Models;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SqlMapper.Reading;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal class OleDbSelectQuery<TResult> : SelectQuery<TResult>
    {
        public OleDbSelectQuery(Database database, string tableName, string alias) : base(database, tableName, alias)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            // Any positive Offset throws NotSupportedException before any text is written.
            if (Offset > 0)
            {
                throw new NotSupportedException("OFFSET");
            }
            BuildFromBlock(builder, context, Mode, true, " ", "  ");
            BuildJoinsBlock(builder, context);
            BuildWhereBlock(builder, context);
            BuildGroupByBlock(builder);
            // ORDER BY is written only when sort fields exist and Mode is Default; any other mode
            // drops it.
            if (_orderFields.Count > 0 && Mode == SelectMode.Default)
            {
                BuildOrderByBlock(builder);
            }
        }
    }
}
