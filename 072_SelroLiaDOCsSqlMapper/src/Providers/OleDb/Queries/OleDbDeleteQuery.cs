/*
 * Builds an OLE DB DELETE statement in three parts: the query name through AppendQueryName, then
 * DELETE FROM with the table name unchanged, then the WHERE block built with the context.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal sealed class OleDbDeleteQuery : DeleteQuery
    {
        public OleDbDeleteQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            AppendQueryName(builder);
            builder.Append("DELETE FROM ").Append(TableName);
            BuildWhereBlock(builder, context);
        }
    }
}
