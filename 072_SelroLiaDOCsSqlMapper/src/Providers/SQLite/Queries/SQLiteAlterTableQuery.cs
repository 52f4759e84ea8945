/*
 * Adapts the shared ALTER TABLE query to SQLite. Each changed column becomes an SQLite field
 * object, and the SQL text comes from a base helper that is given only the table name and the
 * builder.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	[SuppressMessage(  "Potential Code Quality Issues",  "RECS0154:Parameter is never used", Justification = "<Ожидание>")]
	internal sealed class SQLiteAlterTableQuery : AlterTableQuery
	{	
		public SQLiteAlterTableQuery(Database database, String tableName) 
			: base(database, tableName)
		{
		}

		protected override ModifyingField CreateModifyingField(String name, DataTypes type, bool nullable, int size, int precision, object defaultValue, String defaultConstraint)
		{
			// The new field receives this query itself, not the database, as its first argument.
			return new SQLiteModifyingField(this, name, type, nullable, size, precision, defaultValue, defaultConstraint);
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// The SqlContext is not used here, which is what the suppressed unused-parameter
			// warning covers.
			BuildSqlWithoutLastComma(TableName, builder);
		}
	}
}
