/*
 * Writes one SQL Server column definition: the name, then the database type name and its size or
 * precision options from SqlServerDataTypesConverter, then NULL or NOT NULL. When a default value
 * exists, it adds DEFAULT with the value escaped by the database's escaping for the field's type.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
	/// <summary>Описание модифицируемого поля SQL Server: имя, тип, NULL/NOT NULL и значение по
	/// умолчанию (с именем ограничения, если оно задано).</summary>
	internal sealed class SqlServerModifyingField : ModifyingField
	{
		public SqlServerModifyingField(TableDDLQuery query, string name,
			DataTypes type, bool nullable, int size, int precision,
			object defaultValue, string defaultConstraint)
			: base(query, name, type, nullable, size, precision, defaultValue, defaultConstraint) {}

		internal override void BuildSql(StringBuilder builder)
		{
			var sqlType = SqlServerDataTypesConverter.Instance.GetDbType(Type);

			builder.Append(Name).Append(' ').Append(SqlServerDataTypesConverter.Instance.GetDbTypeName(sqlType));
			SqlServerDataTypesConverter.Instance.AppendTypeOptions(builder, sqlType, Size, Precision);
			builder.Append(Nullable ? " NULL" : " NOT NULL");

			// A null DefaultValue means no DEFAULT clause, and in that case the constraint name is
			// not written either.
			if (DefaultValue != null)
			{
				if (!string.IsNullOrEmpty(DefaultConstraint))
					builder.Append(" CONSTRAINT ").Append(DefaultConstraint);
				builder.Append(" DEFAULT ").Append(Query.Database.Escaping.Escape(DefaultValue, Type));
			}
		}
	}
}
