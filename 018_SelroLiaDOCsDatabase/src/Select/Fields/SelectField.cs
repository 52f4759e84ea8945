/*
 * Places a sub-query in a select list as a parenthesized expression with an optional alias. Each
 * dialect method opens the parenthesis with a line break, lets the sub-query append its own text,
 * then the overridden BuildAlias closes the parenthesis.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace SelroLia.DOCs.Database.Select.Fields
{
	[ExcludeFromCodeCoverage]
	public class SelectField : QueryField
	{
		public SelectQueryBuilder SubQuery { get; set; }

		/// <summary>
		/// Создает поле запроса на выборку.
		/// </summary>
		/// <param name="name">Имя поля.</param>
		/// <param name="subQuery">Sub запрос на выборку содержащая данное поле как результат.</param>
		public SelectField(QueryBuilder query, string name, SelectQueryBuilder subQuery) : base(query, name)
		{
			// The sub-query is required because ToString and every text method dereference it.
			SubQuery = subQuery ?? throw new ArgumentNullException(nameof(subQuery));
		}

		public override string ToString()
		{
			return SubQuery.ToString();
		}

		/// <inheritdoc/>
		public override void GetSqlText(StringBuilder builder)
		{
			ThrowIfArgumentsAreNull(Database, builder);
			// Only the SQL Server path prepares the sub-query's initialization text, using the
			// sub-query's own database and context.
			SubQuery.BuildInitializeText(SubQuery.Database, SubQuery.Context);
			builder.AppendLine("(");
			SubQuery.GetSqlText(builder);
			BuildAlias(builder);
		}

		/// <inheritdoc/>
		public override void GetPostgreSqlText(StringBuilder builder)
		{
			ThrowIfArgumentsAreNull(Database, builder);
			builder.AppendLine("(");
			SubQuery.GetPostgreSqlText(builder);
			BuildAlias(builder);
		}

		public override void GetOracleText(StringBuilder builder)
		{
			ThrowIfArgumentsAreNull(Database, builder);
			builder.AppendLine("(");
			SubQuery.GetOracleText(builder);
			BuildAlias(builder);
		}

		protected override void BuildAlias(StringBuilder builder)
		{
			ThrowIfArgumentsAreNull(Database, builder);
			var alias = Alias;
			// Without an alias the output ends with ")" and a line break; otherwise, for example,
			// ") AS X" and a line break.
			if (string.IsNullOrEmpty(alias))
			{
				builder.AppendLine(")");
				return;
			}
			builder.Append(") AS ");
			builder.AppendLine(alias);
		}
	}
}
