/*
 * Query that checks whether a database object such as a table, view, routine or column exists. On
 * SQL Server the ItemType enum name is passed as the OBJECTPROPERTY property. On PostgreSQL it
 * selects one of four repository queries. The static ItemExists helpers either treat any integer
 * above zero as existing or return the scalar as the requested type. Oracle execution throws here,
 * and TableExistsQuery overrides it for tables.
 */
namespace SelroLia.DOCs.DatabaseObjects.Queries
{
    using System;
    using System.Text;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Objects;
    using SelroLia.DOCs.DatabaseObjects.Gateways;

    /// <summary />
    public class ItemExistsQuery : Query
    {
        /// <summary />
        public ItemExistsQuery(string itemName, DatabaseGateway database, RDBMSItemType itemType, string secondItemName = "")
            : base(database)
        {
            ItemName = itemName;
            ItemType = itemType;
            SecondItemName = secondItemName;
        }

        /// <summary />
        public virtual string ItemName { get; set; }

        /// <summary />
        public virtual string SecondItemName { get; set; }

        /// <summary />
        public virtual RDBMSItemType ItemType { get; set; }

        /// <summary />
        public override void GetSqlText(StringBuilder builder)
        {
            // Example: "Docs" with IsUserTable gives SELECT
            // ISNULL(OBJECTPROPERTY(OBJECT_ID('[dbo].[Docs]'), 'IsUserTable'), 0). This returns 1
            // for an existing user table, and 0 when the object is missing because ISNULL replaces
            // the NULL. SecondItemName plays no part in this text.
            builder.AppendFormat("SELECT ISNULL(OBJECTPROPERTY(OBJECT_ID('[dbo].[{0}]'), '{1}'), 0)", EscapeLiteral(ItemName), ItemType.ToString());
        }

        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary />
        public override object ExecuteOracle(ExecuteType type)
        {
            throw new NotImplementedException("FunctionExistsQuery not implemented for Oracle");
        }

        /// <summary />
		public override void GetPostgreSqlText(StringBuilder builder)
        {
            // Functions and procedures are looked up by the full ItemName. Tables and views are
            // looked up by the result of Database.GetTableNameOnly. A column uses ItemName as the
            // table and SecondItemName as the column. Any other ItemType appends nothing to the
            // builder.
            if (this.ItemType == RDBMSItemType.IsInlineFunction ||
                this.ItemType == RDBMSItemType.IsProcedure ||
                this.ItemType == RDBMSItemType.IsScalarFunction ||
                this.ItemType == RDBMSItemType.IsTableFunction)
            {
                builder.Append(Repository.GetQuery(Repository.ExistsQuery + "PostgreSql.FunctionExistsQuery", this.Database.Schema, this.ItemName));
            }
            else if (this.ItemType == RDBMSItemType.IsTable || this.ItemType == RDBMSItemType.IsUserTable)
            {
                builder.Append(Repository.GetQuery(Repository.ExistsQuery + "PostgreSql.TableExistsQuery", this.Database.Schema, this.Database.GetTableNameOnly(this.ItemName)));
            }
            else if (this.ItemType == RDBMSItemType.IsView)
            {
                builder.Append(Repository.GetQuery(Repository.ExistsQuery + "PostgreSql.ViewExistsQuery", this.Database.Schema, this.Database.GetTableNameOnly(this.ItemName)));
            }
            else if (this.ItemType == RDBMSItemType.IsColumn)
            {
                builder.Append(Repository.GetQuery(Repository.ExistsQuery + "PostgreSql.FieldExistsQuery", this.Database.Schema, this.ItemName, this.SecondItemName));
            }
        }

        /// <summary />
        public override void GetOracleText(StringBuilder builder)
        {
            throw new NotSupportedException();
        }

        /// <summary />
        public override bool ReturnRecordset
        {
            get { return true; }
        }

        /// <summary />
        public static bool ItemExists(string itemName, DatabaseGateway database, RDBMSItemType itemType, string secondName = "")
        {
            var query = new ItemExistsQuery(itemName, database, itemType, secondName);
            var exists = query.ExecuteInt();
            // Any positive value counts as existing, so the 0 fallback of the SQL Server text
            // reads as absent.
            return exists > 0;
        }

        /// <summary />
        public static T ItemExists<T>(string itemName, DatabaseGateway database, RDBMSItemType itemType, string secondName = "")
        {
            var query = new ItemExistsQuery(itemName, database, itemType, secondName);
            return query.ExecuteScalar<T>();
        }
    }
}
