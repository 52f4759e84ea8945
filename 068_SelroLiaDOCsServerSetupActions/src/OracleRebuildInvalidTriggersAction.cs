/*
 * Repairs invalid, enabled UPDATE triggers in the current Oracle schema. For each such trigger it
 * reads the full source and its table. It then rewrites the quoted table name that follows "UPDATE
 * <user>." to the nearest existing table name and re-executes the CREATE OR REPLACE text. Triggers
 * whose body is empty, or that cannot be repaired, are then disabled. Both queries filter by the
 * schema owner taken from the gateway's user name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.Oracle;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Пересоздание нерабочих тригегров на автообновление поля modifieddate (вместе с именем пользователя) для таблиц Oracle 11
	/// </summary>
	public class OracleRebuildInvalidTriggersAction : SetupAction
	{
		/// <summary>
		/// Lists every table name owned by the schema, in name order; {0} is the owner.
		/// </summary>
		private const string _getAllTablesQuery =
			"SELECT TABLE_NAME " +
			"FROM ALL_TABLES " +
			"WHERE OWNER = '{0}' " +
			"ORDER BY TABLE_NAME";

		/// <summary>
		/// The CTE rebuilds each trigger's full source by joining ALL_SOURCE lines in line order
		/// and prefixing CREATE OR REPLACE, so the body can be run directly as DDL. The columns
		/// returned are the table name, the trigger name and the body.
		/// </summary>
		private const string _findInvalidTriggersQuery =
			"WITH TRIGGERS_SOURCE(TRIGGER_NAME, TRIGGER_BODY) AS (" +
			"SELECT NAME, 'CREATE OR REPLACE ' || LISTAGG(TEXT, ' ') WITHIN GROUP(ORDER BY LINE) " +
			"FROM ALL_SOURCE " +
			"WHERE OWNER = '{0}' " +
			"  AND TYPE = 'TRIGGER'" +
			"GROUP BY NAME" +
			")" +
			"SELECT ALL_TRIGGERS.TABLE_NAME, ALL_TRIGGERS.TRIGGER_NAME, TRIGGERS_SOURCE.TRIGGER_BODY " +
			"FROM ALL_TRIGGERS " +
			"INNER JOIN ALL_OBJECTS " +
			"  ON ALL_OBJECTS.OBJECT_NAME = ALL_TRIGGERS.TRIGGER_NAME " +
			" AND ALL_TRIGGERS.OWNER = '{0}' " +
			"INNER JOIN TRIGGERS_SOURCE " +
			"  ON TRIGGERS_SOURCE.TRIGGER_NAME = ALL_TRIGGERS.TRIGGER_NAME " +
			"WHERE ALL_OBJECTS.OWNER = '{0}' " +
			"  AND ALL_OBJECTS.OBJECT_TYPE = 'TRIGGER' " +
			"  AND ALL_OBJECTS.STATUS = 'INVALID' " +
			"  AND ALL_TRIGGERS.STATUS = 'ENABLED' " +
			"  AND ALL_TRIGGERS.TRIGGERING_EVENT = 'UPDATE'" +
			"ORDER BY ALL_TRIGGERS.TABLE_NAME, ALL_TRIGGERS.TRIGGER_NAME";

		private class TriggerInfo
		{
			public TriggerInfo(string tableName, string triggerName, string triggerBody)
			{
				TableName = tableName;
				TriggerName = triggerName;
				TriggerBody = triggerBody;
			}

			public string TableName { get; }
			public string TriggerName { get; }
			/// <summary>
			/// Only ClearTriggerBody changes the body, and an empty body later marks the trigger
			/// for disabling.
			/// </summary>
			public string TriggerBody { get; private set; }

			/// <summary>
			/// Очистить тело тригтера
			/// Нужно вызвать, если мы не смогли пересоздать тригтер и пометить его как нерабочий
			/// </summary>
			internal void ClearTriggerBody()
			{
				TriggerBody = string.Empty;
			}
		}

		protected override void Run(DatabaseSession session)
		{
			ActionLogger.Trace($"{nameof(OracleRebuildInvalidTriggersAction)}");

			if (session.Database.DatabaseServer != DatabaseServerType.Oracle)
			{
				throw new PlatformNotSupportedException($"{session.Database.DatabaseServer}");
			}

			ProcessInvalidBuTriggers(session.Database);
		}

		private static Query BuildGetAllTablesQuery(DatabaseGateway database)
		{
			// Single quotes in the user name are doubled because it is formatted into a string
			// literal; a null user name leaves {0} empty.
			return new RawQuery(database, string.Format(_getAllTablesQuery, database.UserName?.Replace("'", "''")));
		}

		private static Query BuildFindInvalidBuTriggersQuery(DatabaseGateway database)
		{
			return new RawQuery(database, string.Format(_findInvalidTriggersQuery, database.UserName?.Replace("'", "''")));
		}

		private static List<TriggerInfo> ReadInvalidBuTriggers(DatabaseGateway database)
		{
			var result = new List<TriggerInfo>();

			using (DbDataReader reader = BuildFindInvalidBuTriggersQuery(database).ExecuteReader())
			{
				while (reader.Read())
				{
					// NULL columns become empty strings. Rows without a table or trigger name are
					// dropped, but rows with an empty body are kept and go straight to disabling.
					var triggerTableName = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
					var triggerName = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
					var triggerBody = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);

					if (string.IsNullOrEmpty(triggerTableName) || string.IsNullOrEmpty(triggerName))
						continue;

					var triggerInfo = new TriggerInfo(triggerTableName, triggerName, triggerBody);
					result.Add(triggerInfo);
				}
			}

			return result;
		}

		private static void ProcessInvalidBuTriggers(DatabaseGateway database)
		{
			List<TriggerInfo> invalidBuTriggers = ReadInvalidBuTriggers(database);

			if (invalidBuTriggers.Count == 0)
				return;

			// The table list is loaded only when at least one invalid trigger exists.
			List<string> allTables = BuildGetAllTablesQuery(database).ExecuteList<string>(0, false);

			// FindAll returns a separate list, so clearing bodies inside the loop does not disturb
			// enumeration. Triggers that already have an empty body are not retried.
			foreach (TriggerInfo triggerInfo in invalidBuTriggers.FindAll(triggerInfo => !string.IsNullOrEmpty(triggerInfo.TriggerBody)))
			{
				if (!RebuildInvalidBuTrigger(database, allTables, triggerInfo))
					triggerInfo.ClearTriggerBody();
			}

			// The query is evaluated lazily when DisableInvalidBuTriggers enumerates it, after the
			// loop, so it sees bodies cleared by failed rebuilds.
			IEnumerable<string> triggersToDisable = invalidBuTriggers
				.Where(triggerInfo => string.IsNullOrEmpty(triggerInfo.TriggerBody))
				.Select(triggerInfo => triggerInfo.TriggerName);

			DisableInvalidBuTriggers(database, triggersToDisable);
		}

		private static bool RebuildInvalidBuTrigger(DatabaseGateway database, List<string> tables, TriggerInfo triggerInfo)
		{
			string triggerBody = triggerInfo.TriggerBody;

			// Expects an UPDATE of a table qualified by the schema user name and quoted, such as
			// UPDATE SCHEMA."TABLE" SET "...; the search ignores case.
			string searchString = "UPDATE " + database.UserName + ".\"";
			int startIndex = triggerBody.IndexOf(searchString, StringComparison.OrdinalIgnoreCase);

			if (startIndex < 0)
				return false;

			// The quote-SET-quote marker is searched from the start of the body, not from
			// startIndex.
			int finalIndex = triggerBody.IndexOf("\" SET \"", StringComparison.OrdinalIgnoreCase);

			if (finalIndex < 0)
				return false;

			int tableBeginIndex = startIndex + searchString.Length;
			// tableEndIndex is a length, not a position. Example: if the name starts at 40 and the
			// marker at 52, the length is 12 and characters 40 to 51 are replaced.
			int tableEndIndex = finalIndex - tableBeginIndex;

			// A length of zero or less, as when the marker comes before the UPDATE text, leaves
			// the trigger unrepaired.
			if (tableEndIndex <= 0)
				return false;

			string brokenTableName = triggerBody.Substring(tableBeginIndex, tableEndIndex);
			string repairedTableName = FindNearestTableName(tables, brokenTableName);

			if (string.IsNullOrEmpty(repairedTableName))
				return false;

			// Only the text between the quotes is replaced; the quotes and the rest of the body
			// stay as they were.
			triggerBody = triggerBody.Substring(0, tableBeginIndex) + repairedTableName + triggerBody.Substring(tableBeginIndex + tableEndIndex);

			// If this statement throws, the exception leaves the action and the remaining triggers
			// are neither rebuilt nor disabled.
			database.ExecuteNonQuery(triggerBody);
			return true;
		}

		private static void DisableInvalidBuTriggers(DatabaseGateway database, IEnumerable<string> triggersToDisable)
		{
			foreach (string triggerName in triggersToDisable)
			{
				// The statement text comes from OracleEnableIdentityTriggerQueryBuilder, called
				// with false to disable the trigger.
				string query = OracleEnableIdentityTriggerQueryBuilder.Build(database, triggerName, false);
				new RawQuery(database, query).ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}
		}

		private static string FindNearestTableName(List<string> allTables, string brokenTableName)
		{
			// Picks the smallest table name not less than the broken one by string.CompareTo. For
			// example, "DOCUMENT" with tables DOC, DOCUMENTS and FILES gives DOCUMENTS. Returns
			// null if every name sorts before it.
			return allTables.Where(tableName => tableName.CompareTo(brokenTableName) >= 0).OrderBy(tableName => tableName).FirstOrDefault();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.OracleRebuildInvalidTriggersAction;
	}
}
