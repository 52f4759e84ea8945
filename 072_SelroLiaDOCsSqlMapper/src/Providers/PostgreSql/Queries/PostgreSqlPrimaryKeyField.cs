/*
 * Writes a table-level PRIMARY KEY constraint on its own indented line. For example, fields Id and
 * Ver give "PRIMARY KEY (Id, Ver)".
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	/// <summary>Представляет поле первичного ключа PostgreSQL.</summary>
	internal sealed class PostgreSqlPrimaryKeyField : PrimaryKeyField
	{
		public PostgreSqlPrimaryKeyField(string keyName, string[] fields) : base(keyName, fields) {}

		internal override void BuildSql(StringBuilder builder)
		{
			builder.Append("\r\n    PRIMARY KEY (").Append(string.Join(", ", Fields)).Append(')');
		}
	}
}
