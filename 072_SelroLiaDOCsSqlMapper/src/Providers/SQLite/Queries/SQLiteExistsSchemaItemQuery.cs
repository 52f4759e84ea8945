/*
 * Builds a query that counts the rows in sqlite_master matching a schema item's kind and name, so
 * a result above zero means the index or table exists. Only indexes and user tables are mapped to
 * an SQLite type.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal sealed class SQLiteExistsSchemaItemQuery : ExistsSchemaItemQuery
    {
        #region Конструкторы

        public SQLiteExistsSchemaItemQuery(Database database, SchemaItems itemType, string itemName) : base(database, itemType, itemName) { }

        #endregion

        #region Методы

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            string type;

            // Maps the item kind to the value of sqlite_master's type column. Any other kind
            // throws NotSupportedException carrying the enum's text.
            switch (Type)
            {
                case SchemaItems.Index:
                    type = "index";
                    break;
                case SchemaItems.UserTable:
                    type = "table";
                    break;
                default:
                    throw new NotSupportedException(Type.EnumToString());
            }

            // Name is placed between single quotes as given. For example, table Users gives "...
            // WHERE type='table' and name='Users'".
            builder
                .Append("SELECT COUNT(*) FROM sqlite_master WHERE type='")
                .Append(type)
                .Append("' and name='")
                .Append(Name)
                .Append('\'');
        }
        #endregion
    }
}
