/*
 * Builds data-changing SQL for a named table and can guard it with a "not exists" subquery held in
 * CheckNotExistsSelect. Derived builders call the helper that matches their server. That helper
 * copies the subquery's parameters into this query's Parameters and wraps the subquery text. SQL
 * Server gets IF NOT EXISTS(...), and PostgreSQL gets a WHERE or AND NOT EXISTS(...) clause.
 * BuildInitializeText passes initialization on to the subquery so its text is prepared along with
 * this query.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Resources;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.ChangingData
{
	public abstract class ChangingDataQueryBuilder : QueryBuilder
	{
		protected ChangingDataQueryBuilder(string tableName, DatabaseGateway database) : base(database)
		{
			TableName = tableName;
		}

		public string TableName { get; set; }

		public virtual string TableAlias { get; set; }

		public SelectQueryBuilder CheckNotExistsSelect { get; set; }

		protected void AppendSqlCheckNotExistsSelect(StringBuilder builder)
		{
			if (CheckNotExistsSelect == null)
				return;

			if (DatabaseServer != DatabaseServerType.SqlServer)
				throw new InvalidOperationException($"Проверьте модель запросов. Вызов для типа сервера = {DatabaseServer}");

			// Parameters are merged before the subquery text is written, so placeholders in the
			// nested SELECT resolve against this query's parameter list.
			Parameters.AddRange(CheckNotExistsSelect.Parameters);

			builder.Append("IF NOT EXISTS(");
			CheckNotExistsSelect.GetSqlText(builder);
			builder.AppendLine(")");
		}

		/// <summary>
		/// addWhere lets a caller whose statement already has a WHERE pass "AND" instead, giving
		/// "AND NOT EXISTS(...)".
		/// </summary>
		protected void AppendPostgreSqlCheckNotExistsSelect(StringBuilder builder, string addWhere = "WHERE")
		{
			if (CheckNotExistsSelect == null)
				return;

			if (DatabaseServer != DatabaseServerType.PostgreSql)
				throw new InvalidOperationException($"Проверьте модель запросов. Вызов для типа сервера = {DatabaseServer}");

			Parameters.AddRange(CheckNotExistsSelect.Parameters);

			builder.AppendFormat("{0} NOT EXISTS(", addWhere);
			CheckNotExistsSelect.GetPostgreSqlText(builder);
			builder.AppendLine(")");
		}

		protected void AppendOracleCheckNotExistsSelect(StringBuilder builder)
		{
			if (CheckNotExistsSelect == null)
				return;

			if (DatabaseServer != DatabaseServerType.Oracle)
				throw new InvalidOperationException($"Проверьте модель запросов. Вызов для типа сервера = {DatabaseServer}");

			if (builder == null)
				throw new ArgumentNullException(nameof(builder));
		}

		public override void BuildInitializeText(DatabaseGateway database, QueryContext context)
		{
			base.BuildInitializeText(database, context);

			if (SuppressInitializeTextBuilding)
				return;

			// This step is reached only after the base step and only when initialization is not
			// suppressed. A null subquery is skipped.
			CheckNotExistsSelect?.BuildInitializeText(database, context);
		}
	}
}
