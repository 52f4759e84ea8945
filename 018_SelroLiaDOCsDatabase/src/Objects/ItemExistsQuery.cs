/*
 * Checks whether a named database object of a given RDBMSItemType exists, by producing
 * server-specific SQL that yields 1 or 0. The static ItemExists helpers open a session, build this
 * query, and read either an int, where a positive value means present, or a scalar of the caller's
 * type. SQL Server uses OBJECTPROPERTY for most types and sys.indexes for indexes. PostgreSQL
 * chooses a repository query or an existence builder by type, and the Oracle text checks indexes
 * only.
 */
using System;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Database.PostgreSql;
using SelroLia.DOCs.Database.Resources;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Database.Objects
{
	public class ItemExistsQuery : Query
	{
		/// <summary>
		/// secondItemName is read only by the PostgreSQL column check, where ItemName is the table
		/// and secondItemName is the column.
		/// </summary>
		public ItemExistsQuery(string itemName, DatabaseGateway database, RDBMSItemType itemType, string secondItemName = "") : base(database)
		{
			ItemName = itemName;
			ItemType = itemType;
			SecondItemName = secondItemName;
		}

		public RDBMSItemType ItemType { get; set; }

		public string ItemName { get; set; }

		public string SecondItemName { get; set; }

		public override bool ReturnRecordset => true;

		public static bool ItemExists(string itemName, DatabaseGateway database, RDBMSItemType itemType, string secondName = "")
		{
			using (database.CreateSession())
			{
				var objectExists = new ItemExistsQuery(itemName, database, itemType, secondName);

				return objectExists.ExecuteInt() > 0;
			}
		}

		public static T ItemExists<T>(string itemName, DatabaseGateway database, RDBMSItemType itemType, string secondName = "")
		{
			using (database.CreateSession())
			{
				var objectExists = new ItemExistsQuery(itemName, database, itemType, secondName);

				return objectExists.ExecuteScalar<T>();
			}
		}

		public override object ExecuteOracle(ExecuteType type)
		{
			// The Oracle text ignores ItemType, so any type other than IsIndex gets a warning
			// logged, and the same index query then runs.
			if (ItemType != RDBMSItemType.IsIndex)
				NLogHelper.Log.Warn(Texts.FunctionExistsQueryNotSupported);

			var queryText = new StringBuilder();

			GetOracleText(queryText);

			// The built text is wrapped in a RawQuery and run on the same gateway.
			var query = new RawQuery(Database, queryText.ToString());
			return query.ExecuteInt();
		}

		public override void GetOracleText(StringBuilder builder)
		{
			builder.AppendFormat("SELECT CASE WHEN EXISTS(SELECT INDEX_NAME FROM IND WHERE INDEX_NAME = '{0}') THEN 1 ELSE 0 END FROM DUAL", EscapeLiteral(ItemName));
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			// All function-like and procedure types share one repository query, which takes the
			// schema and the name as arguments.
			if (new[] { RDBMSItemType.IsScalarFunction, RDBMSItemType.IsProcedure, RDBMSItemType.IsInlineFunction, RDBMSItemType.IsTableFunction }.Contains(ItemType))
			{
				builder.Append(QueriesRepository.GetQuery(Database, "FunctionExistsQuery", Server.Common.Validators.SqlValidatorMode.None, null, Database.Schema, ItemName));
			}
			else
			if (new[] { RDBMSItemType.IsTable, RDBMSItemType.IsUserTable }.Contains(ItemType))
			{
				builder.Append(PostgreSqlExistQueryBuilders.GetTableExistsQuery(Database, ItemName));
			}
			else
			if (ItemType == RDBMSItemType.IsView)
			{
				builder.Append(PostgreSqlExistQueryBuilders.GetViewExistsQuery(Database, ItemName));
			}
			else
			if (ItemType == RDBMSItemType.IsColumn)
			{
				builder.Append(PostgreSqlExistQueryBuilders.GetFieldExistsQuery(Database, ItemName, SecondItemName));
			}
			else
			if (ItemType == RDBMSItemType.IsIndex)
			{
				builder.AppendFormat("select exists(select indexname from pg_indexes where schemaname = '{0}' and indexname = '{1}')::integer", EscapeLiteral(this.Database.Schema), EscapeLiteral(this.ItemName));
			}
		}

		public override void GetSqlText(StringBuilder builder)
		{
			if (ItemType != RDBMSItemType.IsIndex)
			{
				// The enum member's name is written as the OBJECTPROPERTY property name; for
				// example, IsView becomes 'IsView'. A missing object gives NULL, which ISNULL
				// turns into 0.
				builder.AppendFormat("SELECT ISNULL(OBJECTPROPERTY(OBJECT_ID('{0}'), '{1}'), 0)", EscapeLiteral(ItemName), ItemType);

				return;
			}

			builder.AppendFormat("IF EXISTS(SELECT [object_id] FROM [sys].[indexes] WHERE [name] = '{0}') SELECT 1 ELSE SELECT 0", EscapeLiteral(ItemName));
		}

		/// <summary>
		/// Doubles single quotes so the value fits inside a SQL literal, so a'b becomes a''b. A
		/// null value stays null.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value?.Replace("'", "''");
		}
	}
}
