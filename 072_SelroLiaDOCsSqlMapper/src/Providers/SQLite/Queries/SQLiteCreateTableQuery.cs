/*
 * Builds SQLite CREATE TABLE statements. The shared create-table query calls these factories to
 * get SQLite identity, column and primary-key objects. BuildSql then writes the statement header
 * and lets a base helper append the rest.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	internal sealed class SQLiteCreateTableQuery : CreateTableQuery
	{
		public SQLiteCreateTableQuery(Database database, String tableName) 
			: base(database, tableName)
		{
		}

		protected override IdentityField CreateIdentityField(String name, String sequenceName, DataTypes type, Int64 increment, Int64 minValue, Int64 maxValue)
		{
			// Unlike the column factory, the identity field receives the database rather than this
			// query. Increment and the value bounds are passed through unchanged.
			return new SQLiteIdentityField(Database, name, sequenceName, type, increment, minValue, maxValue);
		}

		protected override ModifyingField CreateModifyingField(String name, DataTypes type, bool nullable, int size, int precision, object defaultValue, String defaultConstraint)
		{
			return new SQLiteModifyingField(this, name, type, nullable, size, precision, defaultValue, defaultConstraint);
		}

		protected override PrimaryKeyField CreateSetPrimaryKey(String keyName, String[] fields)
		{
			// The key name and column names are handed over as given, with no check here for empty
			// or repeated names.
			return new SQLitePrimaryKeyField(keyName, fields);
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			builder.Append("CREATE TABLE ").Append(TableName);
			// Only the builder is passed to the base helper, so the context goes unused.
			BuildSqlWithoutLastComma(builder);
		}
	}
}
