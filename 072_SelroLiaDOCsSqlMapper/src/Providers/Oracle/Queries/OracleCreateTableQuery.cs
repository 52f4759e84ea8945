/*
 * Builds Oracle CREATE TABLE text. Its factory overrides give the base query Oracle-specific
 * identity, regular and primary key field objects. BuildSql writes the statement head itself,
 * choosing between a normal and a global temporary table, then hands the column and constraint
 * body to the base builder.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleCreateTableQuery : CreateTableQuery
	{
		#region Конструкторы и деструкторы

		public OracleCreateTableQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		#endregion

		#region Методы

		protected override IdentityField CreateIdentityField(string name, string sequenceName,
			DataTypes type, long increment, long minValue, long maxValue)
		{
			// Unlike CreateModifyingField, this passes the database rather than the query.
			return new OracleIdentityField(Database, name, sequenceName, type, increment, minValue, maxValue);
		}

		protected override ModifyingField CreateModifyingField(string name, DataTypes type, bool nullable, int size,
			int precision, object defaultValue, string defaultConstraint)
		{
			return new OracleModifyingField(this, name, type, nullable, size, precision, defaultValue, defaultConstraint);
		}

		protected override PrimaryKeyField CreateSetPrimaryKey(string keyName, string[] fields)
		{
			return new OraclePrimaryKeyField(keyName, fields);
		}
		
		#endregion
		
		#region Переопределённые методы

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// A leading "@" marks a temporary table. For example, "@tmp" yields "CREATE GLOBAL
			// TEMPORARY TABLE tmp", because Substring(1) strips the marker.
			if (TableName.StartsWith("@"))
			{
				builder.Append("CREATE GLOBAL TEMPORARY TABLE ").Append(TableName.Substring(1));
			}
			else
			{
				builder.Append("CREATE TABLE ").Append(TableName);
			}

			BuildSqlWithoutLastComma(builder);
		}

		#endregion
	}
}
