/*
 * Writes a DROP VIEW statement for the name as given, preceded by a CRLF. The SqlContext is
 * ignored and no $ is stripped.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal sealed class OleDbDropViewQuery : DropViewQuery
    {
        public OleDbDropViewQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            builder.Append("\r\nDROP VIEW ").Append(TableName);
        }
    }
}
