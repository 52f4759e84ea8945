/*
 * Writes one column of a PostgreSQL index definition, for example "Name DESC NULLS LAST".
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	/// <summary>Представляет индексное поле PostgreSQL.</summary>
	internal sealed class PostgreSqlIndexField : IndexField
	{
		public PostgreSqlIndexField(string name, SortOrder sortOrder, bool nullsLast) : base(name, sortOrder, nullsLast) {}

		internal override void BuildSql(StringBuilder builder)
		{
			builder.Append(Name);

			// Unspecified writes no direction and leaves the database's default order.
			if (SortOrder != SortOrder.Unspecified)
			{
				builder.Append(' ').Append(SortOrder.GetText());
			}

			if (NullsLast)
			{
				builder.Append(" NULLS LAST");
			}
		}
	}
}
