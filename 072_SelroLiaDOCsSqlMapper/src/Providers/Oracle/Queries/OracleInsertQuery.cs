/*
 * Builds a single-row Oracle INSERT. It writes an optional query name, then the column list from
 * each field's name, then a VALUES list of each field's escaped value in the same order.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
    internal sealed class OracleInsertQuery<TResult> : InsertQuery<TResult>
    {
        public OracleInsertQuery(Database database, string tableName) : base(database, tableName)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            AppendQueryName(builder);

            builder.Append("INSERT INTO ").Append(TableName).Append(" (");
            QueryConstructor.BuildFields(builder, _fields, f => f.Name);
            builder.Append(")\r\n");

            // Requests for returned columns raise NotSupportedException after the column list is
            // already written, so the builder holds a partial statement at that point.
            if (_returningFields.Count > 0)
            {
                throw new System.NotSupportedException("RETURNING");
            }

            builder.Append("VALUES (");
            // Both lists walk the same _fields collection, so column i always pairs with value i.
            QueryConstructor.BuildFields(builder, _fields, f => f.GetEscapedString(Database, context));
            builder.Append(')');
        }
    }
}
