/*
 * Writes the column definition for a PostgreSQL identity field inside CREATE TABLE. The PostgreSQL
 * type and its name come from the shared data-type converter.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	/// <summary>Представляет поле идентификатора PostgreSQL.</summary>
	internal sealed class PostgreSqlIdentityField : IdentityField
	{
		public PostgreSqlIdentityField(Database database, string name, string sequenceName,
			DataTypes type, long increment, long minValue, long maxValue)
			: base(database, name, sequenceName, type, increment, minValue, maxValue) {}

		internal override void BuildSql(StringBuilder builder)
		{
			var npgsqlType = PostgreSqlDataTypesConverter.Instance.GetDbType(Type);
			// Long maps to size 8 and every other type to size 4. This size goes to
			// AppendTypeOptions with precision -1.
			int size = Type == DataTypes.Long ? 8 : 4;

			// Each column starts on a new, indented line of the CREATE TABLE body.
			builder.Append("\r\n    ").Append(Name).Append(' ').Append(PostgreSqlDataTypesConverter.Instance.GetDbTypeName(npgsqlType));
			PostgreSqlDataTypesConverter.Instance.AppendTypeOptions(builder, npgsqlType, size, -1);
			builder.Append(')');
		}
	}
}
