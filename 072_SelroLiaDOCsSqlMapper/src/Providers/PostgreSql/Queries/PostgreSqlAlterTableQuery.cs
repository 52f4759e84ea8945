/*
 * Supplies PostgreSQL column definitions for ALTER TABLE through the PostgreSqlModifyingField
 * factory. The statement text is left to the base class's BuildSqlWithoutLastComma, which receives
 * the table name; the SqlContext is not used here.
 */
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	internal sealed class PostgreSqlAlterTableQuery : AlterTableQuery
	{
		public PostgreSqlAlterTableQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		protected override ModifyingField CreateModifyingField(string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint)
		{
			return new PostgreSqlModifyingField(this, name, type, nullable, size, precision, defaultValue, defaultConstraint);
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			BuildSqlWithoutLastComma(TableName, builder);
		}
	}
}
