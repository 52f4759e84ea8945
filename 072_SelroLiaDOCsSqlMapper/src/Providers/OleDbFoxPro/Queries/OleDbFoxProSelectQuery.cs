/*
 * Builds a FoxPro SELECT by turning Top and Offset into RECNO() conditions that are added to the
 * WHERE block, unlike the OleDb base, which refuses any offset. The FROM, join, WHERE and GROUP BY
 * blocks are then written in order. ORDER BY follows only when sort fields exist and the mode is
 * Default. The FROM block is built with "(" and ") " as its wrappers.
 */
using System.Data;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Models;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SqlMapper.Reading;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro.Queries
{
    internal sealed class OleDbFoxProSelectQuery<TResult> : OleDbSelectQuery<TResult>
    {
        public OleDbFoxProSelectQuery(Database database, string tableName, string alias) : base(database, tableName, alias)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            TermBlock offsetBlock = null;
            // Offset is cast to int before any of the comparisons below.
            int offsetNumber = (int)Offset;
            if (offsetNumber > 0)
            {
                offsetBlock = new TermBlock(this);
                if (Top > 0)
                {
                    // With both values set, rows form a closed range: Offset 10 and Top 5 keep
                    // record numbers 11 through 15.
                    offsetBlock.WithRawBetween("RECNO()", offsetNumber + 1, offsetNumber + Top);
                }
                else
                {
                    // Offset alone keeps every record after it: Offset 10 gives RECNO() greater
                    // than 10.
                    offsetBlock.WithValueRawFieldTerm("RECNO()", Oper.GreaterThan, offsetNumber);
                }
            }
            else
            {
                if (Top > 0)
                {
                    // Top alone keeps the first Top records: Top 5 gives RECNO() less than 6.
                    offsetBlock = new TermBlock(this).WithValueRawFieldTerm("RECNO()", Oper.LessThan, Top + 1);
                }
            }
            BuildFromBlock(builder, context, Mode, false, "(", ") ");
            BuildJoinsBlock(builder, context);
            // The RECNO() block is passed as an extra WHERE term; it stays null when both Offset
            // and Top are zero or less, which adds no condition.
            BuildWhereBlock(builder, context, offsetBlock);
            BuildGroupByBlock(builder);
            if (_orderFields.Count > 0 && Mode == SelectMode.Default)
            {
                BuildOrderByBlock(builder);
            }
        }
    }
}
