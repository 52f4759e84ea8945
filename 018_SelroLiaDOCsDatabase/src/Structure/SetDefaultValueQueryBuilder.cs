/*
 * Builds a statement that sets a column's default to Value in each database's syntax. Value is not
 * set by the constructor and is inserted into the text as is, without conversion or quoting.
 * Oracle and SQL Server put it in parentheses, PostgreSQL does not.
 */
using System.Text;
using SelroLia.DOCs.Database.Structure.TableModel;

namespace SelroLia.DOCs.Database.Structure
{
	public class SetDefaultValueQueryBuilder : StructureQuery
	{
		public SetDefaultValueQueryBuilder(string tableName, string fieldName, DatabaseGateway database)
			: base(database)
		{
			this.TableName = tableName;
			this.FieldName = fieldName;
		}

		public string TableName { get; set; }

		public string FieldName { get; set; }
		
		public string Value { get; set; }

		public override void GetOracleText(StringBuilder builder)
		{
			builder.AppendFormat("ALTER TABLE {0} MODIFY ({1} DEFAULT ({2}))", TableName, FieldName, Value);
		}

		public override void GetSqlText(StringBuilder builder)
		{
			builder.AppendFormat("ALTER TABLE {0} ADD DEFAULT ({1}) FOR {2}", TableName, Value, FieldName);
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			builder.AppendFormat("ALTER TABLE {0} ALTER COLUMN {2} SET DEFAULT {1}", TableName, Value, FieldName);
		}
	}
}
