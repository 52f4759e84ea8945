/*
 * Lists the parameter groups that have a log data table name and reports whether each of those
 * tables exists. GetTableDescriptions first runs a select on ParameterGroups and turns every row
 * into a description whose exists flag is false. It then sets that flag for each description from
 * TableExistCache. GetExistsTableDescriptions keeps only the descriptions whose table was found.
 * The optional flag narrows the select to groups with a simple or complex hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using ArgumentsValidator = SelroLia.DOCs.DatabaseObjects.Gateways.ArgumentsValidator;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	public static class DataLogTableDescriptionReader
	{
		public static IReadOnlyCollection<DataLogTableDescription> GetTableDescriptions(DatabaseGateway database, bool groupsWithHierarchyOnly = false)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			// The select is fully read and its reader disposed before any table-existence lookup
			// starts. The exists flags are only meaningful after FillTableExistsInDescriptions has
			// run.
			var dataLogTableDescriptions = ReadTableDescriptions(BuildReadTableDescriptionsQuery(database, groupsWithHierarchyOnly));
			FillTableExistsInDescriptions(database, dataLogTableDescriptions);

			return dataLogTableDescriptions;
		}

		public static IReadOnlyCollection<DataLogTableDescription> GetExistsTableDescriptions(DatabaseGateway database, bool groupsWithHierarchyOnly = false)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			var dataLogDescriptions = GetTableDescriptions(database, groupsWithHierarchyOnly);
			// The filtered result is a new list and can be empty when no log table exists. An
			// empty result is not an error.
			var dataLogDescriptionsExistsOnly = dataLogDescriptions.Where(logTableDescription => logTableDescription.DataLogTableExists).ToList();

			return dataLogDescriptionsExistsOnly;
		}

		private static SelectQueryBuilder BuildReadTableDescriptionsQuery(DatabaseGateway database, bool groupsWithHierarchyOnly = false)
		{
			// The order of AddFields fixes the column ordinals 0 to 3 that ReadTableDescriptions
			// reads. Changing this order means changing those ordinals too. Rows whose
			// LogDataTableName is null are excluded by WhenIsNotNull.
			var query = SelectQueryBuilder
				.Create(SystemTables.ParameterGroups, database)
				.AddFields(
					Fields.ParameterGroups.PK,
						Fields.ParameterGroups.Guid,
						Fields.ParameterGroups.Caption,
						Fields.ParameterGroups.LogDataTableName)
				.WhenIsNotNull(Fields.ParameterGroups.LogDataTableName, LogicalOperatorType.And);

			// When set, only groups with a hierarchy (simple or complex) are listed.
			if (groupsWithHierarchyOnly)
			{
				var hierarchyTypes = new List<int>
				{
					(int)Data.ParameterGroupHierarchyType.Simple,
					(int)Data.ParameterGroupHierarchyType.Complex
				};

				query.WithOneOfTerm(Fields.ParameterGroups.HierarchyType, hierarchyTypes);
			}

			return query;
		}

		private static List<DataLogTableDescription> ReadTableDescriptions(SelectQueryBuilder query)
		{
			var dataLogTableDescriptions = new List<DataLogTableDescription>();

			using (var dbSelectResult = query.ExecuteReader())
			{
				while (dbSelectResult.Read())
				{
					// These ordinals follow the AddFields order: PK, Guid, Caption,
					// LogDataTableName.
					var referencePk = dbSelectResult.GetInt32(0);
					var referenceGuid = dbSelectResult.GetGuid(1);
					var referenceName = dbSelectResult.GetString(2);
					// A null table name would become an empty string here rather than null, so
					// DataLogTableName is never null.
					var dataLogTableName = dbSelectResult.GetNullableStringAsEmpty(3);
					var dataLogTableDescription = new DataLogTableDescription(referencePk, referenceGuid, referenceName, dataLogTableName, false);

					dataLogTableDescriptions.Add(dataLogTableDescription);
				}
			}

			return dataLogTableDescriptions;
		}

		private static void FillTableExistsInDescriptions(DatabaseGateway database, List<DataLogTableDescription> tableDescriptions)
		{
			// ReadTableDescriptions always returns a list, so in practice this returns early only
			// when the select returned no rows.
			if (tableDescriptions.IsNullOrEmpty())
			{
				return;
			}

			foreach (var tableDescription in tableDescriptions)
			{
				// Each description costs one cache lookup, keyed by its log table name.
				var tableExists = TableExistCache.Instance.CheckTableExists(database, tableDescription.DataLogTableName);
				tableDescription.DataLogTableExists = tableExists;
			}
		}
	}
}
