/*
 * Builds SQL Server CREATE TABLE statements, or table-variable declarations. The factory overrides
 * produce SQL Server–specific identity, column and primary key field objects for the base
 * CreateTableQuery. BuildSql writes only the statement header and then hands the field list to
 * BuildSqlWithoutLastComma.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerCreateTableQuery : CreateTableQuery
    {
        public SqlServerCreateTableQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        /// <summary>
        /// The identity field is built from the Database, while the modifying field below is given
        /// the query itself.
        /// </summary>
        protected override IdentityField CreateIdentityField(
            string name,
            string sequenceName,
            DataTypes type,
            long increment,
            long minValue,
            long maxValue)
        {
            return new SqlServerIdentityField(Database, name, sequenceName, type, increment, minValue, maxValue);
        }

        protected override ModifyingField CreateModifyingField(
            string name,
            DataTypes type,
            bool nullable,
            int size,
            int precision,
            object defaultValue,
            string defaultConstraint)
        {
            return new SqlServerModifyingField(
                this,
                name,
                type,
                nullable,
                size,
                precision,
                defaultValue,
                defaultConstraint);
        }

        protected override PrimaryKeyField CreateSetPrimaryKey(string keyName, string[] fields)
        {
            return new SqlServerPrimaryKeyField(keyName, fields);
        }

        internal override void BuildSql(
            StringBuilder builder,
            SqlContext context)
        {
            // A name that starts with @ is a table variable, so the header becomes DECLARE instead
            // of CREATE TABLE; for example, @tmp yields "DECLARE @tmp TABLE".
            if (TableName.StartsWith("@"))
            {
                builder.Append("DECLARE ").Append(TableName).Append(" TABLE");
            }
            else
            {
                builder.Append("CREATE TABLE ").Append(TableName);
            }

            BuildSqlWithoutLastComma(builder);
        }
    }
}
