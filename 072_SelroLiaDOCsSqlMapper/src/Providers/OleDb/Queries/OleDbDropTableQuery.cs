/*
 * Writes a DROP TABLE statement for the table name as given, preceded by a CRLF. The SqlContext is
 * ignored and no $ is stripped.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    sealed class OleDbDropTableQuery : DropTableQuery
    {
        public OleDbDropTableQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            builder.Append("\r\nDROP TABLE ").Append(TableName);
        }
    }
}
