/*
 * OLE DB form of the schema-item existence query; its BuildSql leaves the builder unchanged.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal sealed class OleDbExistsSchemaItemQuery : ExistsSchemaItemQuery
    {
        public OleDbExistsSchemaItemQuery(Database database, SchemaItems itemType, string itemName)
            : base(database, itemType, itemName)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
        }
    }
}
