/*
 * Supplies the SQL Server form of the alter-table query: fields added through the base class
 * become SqlServerModifyingField objects, and SQL output is handed to the base
 * BuildSqlWithoutLastComma with the table name and an ADD separator.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerAlterTableQuery : AlterTableQuery
    {
        public SqlServerAlterTableQuery(Database database, string tableName)
            : base(database, tableName)
        {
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

        internal override void BuildSql(
            StringBuilder builder,
            SqlContext context)
        {
            // Each added column starts on a new indented line after ADD; the context argument is
            // not used here.
            BuildSqlWithoutLastComma(TableName, builder, "\r\n    ADD ");
        }
    }
}
