/*
 * Writes a column definition for PostgreSQL table DDL: name, mapped type with size and precision,
 * NOT NULL, and an optional DEFAULT.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	/// <summary>Представляет описание модифицируемого поля PostgreSQL.</summary>
	internal sealed class PostgreSqlModifyingField : ModifyingField
	{
		public PostgreSqlModifyingField(TableDDLQuery query, string name,
			DataTypes type, bool nullable, int size, int precision,
			object defaultValue, string defaultConstraint)
			: base(query, name, type, nullable, size, precision, defaultValue, defaultConstraint) {}

		internal override void BuildSql(StringBuilder builder)
		{
			var npgsqlType = PostgreSqlDataTypesConverter.Instance.GetDbType(Type);

			builder.Append(Name).Append(' ').Append(PostgreSqlDataTypesConverter.Instance.GetDbTypeName(npgsqlType));
			PostgreSqlDataTypesConverter.Instance.AppendTypeOptions(builder, npgsqlType, Size, Precision);

			if (!Nullable)
			{
				builder.Append(" NOT NULL");
			}
			// DEFAULT is written only for non-nullable columns, so a nullable column with a
			// default value gets no DEFAULT clause. The value is escaped according to the column
			// type to form the SQL literal.
			if (!Nullable && DefaultValue != null)
			{
				string value = Query.Database.Escaping.Escape(DefaultValue, Type);
				builder.Append(" DEFAULT ").Append(value);
			}
		}
	}
}
