/*
 * Rewrites the start and end activity dates of reference parameter group tables, replacing any
 * value equal to one of several fixed per-server SQL date expressions with the database's minimum
 * or maximum date. Run gathers the groups that support activity dates, skips those whose table is
 * missing, and issues a series of UPDATE statements per group. Each update goes through
 * TryReplaceValue, which discards any exception, so one failing expression does not stop the
 * others. The expressions come from server-specific getters, which throw for servers other than
 * SQL Server, Oracle and PostgreSQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DateTimes;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Factories;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class GeneralizeDefaultStartEndDatesAction : SetupAction
	{
		public GeneralizeDefaultStartEndDatesAction()
		{
			ActionGuid = new Guid("D3988501-0ABA-498E-BEF3-A85EFA9472E4");
		}

		protected override void Run(DatabaseSession session)
		{
			// Every update uses this equality operator, so only rows whose date exactly equals the
			// given expression are changed.
			string operation = OperationType.Equal.GetOperation();
			var groupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			var groups = new List<ParameterGroup>();
			DatabaseValuesManager valuesManager = Database.ValuesManager;

			groupsGateway.GetParameterGroups(ParameterGroupType.Reference, 0, false, true)
				.Where(x => x.SupportsActivityDates)
				.ForEach(x =>
				{
					// A group with a complex hierarchy is not updated itself; the hierarchy group
					// fetched by its primary key id is updated in its place.
					if (x.HierarchyType == ParameterGroupHierarchyType.Complex)
						groups.Add(groupsGateway.GetHierarchyGroup(((PrimaryKey)x.Key).Id, false));
					else
						groups.Add(x);
				});

			foreach (ParameterGroup group in groups)
			{
				// Skipping groups without a table keeps the updates from being run against a table
				// that does not exist.
				if (!TableExistCache.Instance.CheckTableExists(Database, group.TableName))
					continue;

				string startField = groupsGateway.Field(SystemFields.StartDate);
				string endField = groupsGateway.Field(SystemFields.EndDate);

				// Each getter is called before TryReplaceValue is entered, so its
				// NotSupportedException for an unknown server is not caught and ends Run at this
				// first call.
				TryReplaceValue(group, SystemFields.StartDate, startField, operation, valuesManager.DateTimeMinValue, GetBadDefaultStartDateValue1());
				TryReplaceValue(group, SystemFields.StartDate, startField, operation, valuesManager.DateTimeMinValue, GetBadDefaultStartDateValue2());
				// For example, on SQL Server a row whose end date equals cast('12/31/9999
				// 23:59:59.000' as datetime) gets DateTimeMaxValue here.
				TryReplaceValue(group, SystemFields.EndDate, endField, operation, valuesManager.DateTimeMaxValue, GetBadDefaultEndDateValue1());
				TryReplaceValue(group, SystemFields.EndDate, endField, operation, valuesManager.DateTimeMaxValue, GetBadDefaultEndDateValue2());
				// This replacement also suppresses errors, so a failure here does not stop
				// the action.
				TryReplaceValue(group, SystemFields.EndDate, endField, operation, valuesManager.DateTimeMaxValue, GetBadDefaultEndDateValue3());

				// These extra SQL Server expressions repeat some of the literals with conversion
				// style 21 instead of the style 104 used by the getters.
				if (Database.DatabaseServer == DatabaseServerType.SqlServer)
				{
					TryReplaceValue(group, SystemFields.StartDate, startField, operation, valuesManager.DateTimeMinValue, "convert(datetime, '1753-01-01 00:00:00.000', 21)");
					TryReplaceValue(group, SystemFields.EndDate, endField, operation, valuesManager.DateTimeMaxValue, "convert(datetime, '9999-31-12 23:59:59.000', 21)");
					TryReplaceValue(group, SystemFields.EndDate, endField, operation, valuesManager.DateTimeMaxValue, "CONVERT(DATETIME, '3000-31-12 23:59:59', 21)");
				}
			}
		}

		/// <summary>
		/// Builds a single UPDATE on the group's table that sets the system field to newValue,
		/// restricted by one term comparing fieldName with the badValue SQL expression.
		/// </summary>
		private void ReplaceValue(ParameterGroup group, SystemFields field, string fieldName, string operation, object newValue, string badValue)
		{
			UpdateQueryBuilder.Create(group, Database)
				.SetFieldValue(field, newValue, default(ParameterTypeId?))
				.WithTerm(fieldName, operation, badValue, LogicalOperatorType.And)
				.ExecuteNonQuery(true, IsolationLevel.Unspecified);
		}

		private void TryReplaceValue(ParameterGroup group, SystemFields field, string fieldName, string operation, object newValue, string badValue)
		{
			// Any exception is discarded, so an expression the server cannot evaluate only skips
			// that one replacement.
			try
			{
				ReplaceValue(group, field, fieldName, operation, newValue, badValue);
			}
			catch
			{
			}
		}

		private string GetBadDefaultStartDateValue1()
		{
			switch (Database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					return "cast('1753-01-01 00:00:00.000' as datetime)";
				case DatabaseServerType.Oracle:
					// Oracle gets the same expression from both start-date getters, so its second
					// update runs the same comparison again.
					return "trunc(date '-4712-1-1','CC')";
				case DatabaseServerType.PostgreSql:
					return "make_timestamp(-4713, 1, 1, 0, 0, 0)";
				default:
					throw new NotSupportedException();
			}
		}

		private string GetBadDefaultStartDateValue2()
		{
			switch (Database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					return "convert(datetime, '1753-01-01 00:00:00.000', 104)";
				case DatabaseServerType.Oracle:
					return "trunc(date '-4712-1-1','CC')";
				case DatabaseServerType.PostgreSql:
					return "to_timestamp('-4713-01-01 00:00:00', 'YYYY-MM-DD HH24:MI:SS')";
				default:
					throw new NotSupportedException();
			}
		}

		public string GetBadDefaultEndDateValue1()
		{
			switch (Database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					return "cast('12/31/9999 23:59:59.000' as datetime)";
				case DatabaseServerType.Oracle:
					return "round(date '9999-01-01','CC')";
				case DatabaseServerType.PostgreSql:
					// PostgreSQL end dates are matched both by make_timestamp here and by
					// to_timestamp in the next getter.
					return "make_timestamp(294276, 12, 31, 0, 0, 0)";
				default:
					throw new NotSupportedException();
			}
		}

		public string GetBadDefaultEndDateValue2()
		{
			switch (Database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					return "convert(datetime, '9999-31-12 23:59:59.000', 104)";
				case DatabaseServerType.Oracle:
					return "round(date '9999-01-01','CC')";
				case DatabaseServerType.PostgreSql:
					return "to_timestamp('9999-12-31 23:59:59.000', 'YYYY-MM-DD HH24:MI:SS')";
				default:
					throw new NotSupportedException();
			}
		}

		public string GetBadDefaultEndDateValue3()
		{
			switch (Database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					// The 3000 expressions match a later fixed end date than the 9999 ones, and
					// are mapped to the same maximum value.
					return "CONVERT(DATETIME, '3000-31-12 23:59:59', 104)";
				case DatabaseServerType.Oracle:
					return "TO_DATE('3000-12-31 23:59:59', 'YYYY-MM-DD HH24:MI:SS')";
				case DatabaseServerType.PostgreSql:
					return "CAST('3000-12-31 23:59:59' AS TIMESTAMP)";
				default:
					throw new NotSupportedException();
			}
		}
	}
}
