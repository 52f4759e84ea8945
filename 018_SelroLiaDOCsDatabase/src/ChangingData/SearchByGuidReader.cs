/*
 * Finds an inserted row's key by its GUID. Each method selects MAX(IdField) from the table where
 * GuidField equals SearchGuidValue, escaped by database.Escape. The Execute methods run this at
 * once, the batch methods append it with a semicolon and line break, and the variable form assigns
 * it to a SQL Server variable.
 */
using System.Text;
using System.Data;
using System.Data.Common;
using System;

namespace SelroLia.DOCs.Database.ChangingData
{
	internal class SearchByGuidReader : IdentityReader
	{
		public string IdField { get; set; }

		public string GuidField { get; set; }

		public Guid SearchGuidValue { get; set; }

		internal override object ExecuteOracle(ExecuteType type, string table, DatabaseGateway database)
		{
			return database.Execute(
						type,
						GetSelectQuery(table, database),
						null,
						CommandType.Text,
						-1,
						string.Empty,
						1);
		}

		internal override object ExecutePostgreSql(ExecuteType type, string table, DatabaseGateway database)
		{
			return database.Execute(
						type,
						GetSelectQuery(table, database),
						null,
						CommandType.Text,
						-1,
						string.Empty,
						1);
		}

		internal override void AppendSqlBatchText(StringBuilder builder, string table, DatabaseGateway database)
		{
			builder.Append(GetSelectQuery(table, database));
			builder.AppendLine(";");
		}

		internal override void AppendSetSqlVariableText(StringBuilder builder, string variable, string table, DatabaseGateway database)
		{
			// This form builds its own text, so it skips the empty-table check in GetSelectQuery.
			builder.AppendFormat("SELECT {0} = MAX({1}) FROM {2} WHERE {3} = {4};",
				variable,
				IdField,
				table,
				GuidField,
				database.Escape(SearchGuidValue));
		}

		internal override void AppendPostgreSqlBatchText(StringBuilder builder, string table, DatabaseGateway database)
		{
			builder.Append(GetSelectQuery(table, database));
			builder.AppendLine(";");
		}

		private string GetSelectQuery(string table, DatabaseGateway database)
		{
			if (string.IsNullOrEmpty(table))
			{
				throw new ArgumentNullException(nameof(table));
			}

			// MAX collapses any matches into one value and gives NULL when no row has the GUID.
			return string.Format("SELECT MAX({0}) FROM {1} WHERE {2} = {3}", IdField, table, GuidField, database.Escape(SearchGuidValue));
		}
	}
}
