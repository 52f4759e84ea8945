/*
 * Renders an OLE DB UPDATE statement into a shared StringBuilder: the query name, the
 * schema-qualified table, a SET list, then the WHERE block supplied by the base class.
 */
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal sealed class OleDbUpdateQuery : UpdateQuery
    {
        public OleDbUpdateQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            AppendQueryName(builder);
            builder.Append("UPDATE ").Append(Database.Naming.GetNameWithSchema(TableName)).Append("\r\n    SET ");
            // Each field is written as its raw name followed by its value, escaped for this
            // database and SQL context.
            QueryConstructor.BuildFields(builder, _fields, f => builder.Append(f.Name).Append(" = ").Append(f.GetEscapedString(Database, context)));
            BuildWhereBlock(builder, context);
        }
    }
}
