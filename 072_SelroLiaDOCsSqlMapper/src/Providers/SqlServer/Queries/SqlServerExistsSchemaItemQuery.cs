/*
 * Builds a SQL Server query that returns 1 when a schema item exists and 0 when it does not.
 * Indexes are looked up by name in sys.indexes. Any other item type goes through OBJECTPROPERTY on
 * the schema-qualified object id. GetTypeName supplies the property name and maps only UserTable,
 * so other non-index types throw while the SQL is being built.
 */
using System;
using System.Text;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerExistsSchemaItemQuery : ExistsSchemaItemQuery
    {
        #region Ctor

        public SqlServerExistsSchemaItemQuery(Database database, SchemaItems itemType, string itemName)
            : base(database, itemType, itemName)
        {}

        #endregion

        #region Internals

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            if (Type == SchemaItems.Index)
            {
                builder.Append("IF EXISTS(SELECT [object_id] FROM [sys].[indexes] WHERE [name] = '")
                    .Append(Name?.Replace("'", "''")).Append("') SELECT 1 ELSE SELECT 0");
            }
            else
            {
                // For schema dbo and name Orders this gives
                // OBJECTPROPERTY(OBJECT_ID('dbo.[Orders]'), 'IsUserTable'). OBJECTPROPERTY yields
                // NULL for an unknown object, and ISNULL turns that NULL into 0.
                builder.Append("SELECT ISNULL(OBJECTPROPERTY(OBJECT_ID('").Append(Database.Details.SchemaName?.Replace("'", "''"))
                    .Append(".[").Append(Name?.Replace("'", "''")).Append("]'), '").Append(GetTypeName(Type)).Append("'), 0)");
            }
        }

        #endregion

        #region Private members

        private static string GetTypeName(SchemaItems type)
        {
            string typeName;
            if (type == SchemaItems.UserTable)
            {
                typeName = "IsUserTable";
            }
            else
            {
                // Reached for every non-index type other than UserTable.
                throw new NotSupportedException(type.EnumToString());
            }

            return typeName;
        }

        #endregion
    }
}
