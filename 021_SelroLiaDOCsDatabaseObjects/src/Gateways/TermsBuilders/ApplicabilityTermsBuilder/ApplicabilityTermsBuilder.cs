/*
 * Narrows a reference load to the objects that apply to the current product settings by adding a
 * negated one-of term over the main table. AddApplicabilityTerms fetches three system parameter
 * groups and, when all exist, builds a list of linked object IDs to leave out.
 * CreateIncludedSelectQuery finds objects whose records match the project, product, modification,
 * structure variants and design or version range. ExcludeObjectIdsByOptions then drops objects
 * whose option codes clash with the product's option data. GetExcludedIds selects the other linked
 * objects of the same group and reference. Each query is left-joined to a design-context subquery
 * that reads a per-thread list of context IDs, which FillDesignContextHierarchy has to fill first.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.TermsBuilders.ApplicabilityTermsBuilder
{
	internal static class ApplicabilityTermsBuilder
	{
		internal static void AddApplicabilityTerms(
			string tableAlias,
			ParameterGroupsGateway groupsGateway,
			ParameterGroup mainGroup,
			TermBlock terms,
			ReferenceLoadSettings loadSettings,
			ApplicabilityGroupType applicabilityGroupType)
		{
			// Nothing is filtered when the group has no applicability support or the filter has no
			// applicability settings; the null-conditional also covers a missing Filter.
			if (!mainGroup.SupportsApplicability ||
				loadSettings.Filter?.ApplicabilitySettingsData == null)
				return;

			var refBypassGroup =
				groupsGateway.GetParameterGroup(SystemParameterGroups.ApplicabilityRecords, true, true, true, true);
			var objBypassGroup =
				groupsGateway.GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts, true, true, true, true);
			var optionBypassGroup =
				groupsGateway.GetParameterGroup(SystemParameterGroups.OptionRecords, true, true, true, true);

			// If any of the three system groups cannot be obtained, the terms are left unchanged
			// and no error is raised.
			if (refBypassGroup == null || objBypassGroup == null || optionBypassGroup == null)
				return;

			using (var session = new DatabaseSession(groupsGateway.Database, nameof(AddApplicabilityTerms), true, IsolationLevel.Unspecified))
			{
				// Only a positive context ID loads the hierarchy, because a null ID compares as
				// false here. Zero and null are handled in AppendDesignContextAndFilterDateQuery
				// without the hierarchy.
				if (loadSettings.Filter.ApplicabilitySettingsData.DesignContextID > _defaultIDValue)
					FillDesignContextHierarchy(loadSettings.Filter.ApplicabilitySettingsData.DesignContextID.Value, groupsGateway.Database);

				// Hierarchy groups are matched on the main table's ApplicabilityInProductsTable
				// column, and all other group types on its ID.
				var applicabilityTableColumn = applicabilityGroupType == ApplicabilityGroupType.Hierarchy
					? SystemFields.ApplicabilityInProductsTable
					: SystemFields.ID;

				// The excluded-ID query runs here, so the term below receives a concrete list of
				// IDs rather than a subquery.
				var excludedIds = GetExcludedIds(
						loadSettings.Filter.ApplicabilitySettingsData,
						refBypassGroup,
						objBypassGroup,
						optionBypassGroup,
						applicabilityGroupType,
						groupsGateway.Database)
					.Get<List<int>>();
				
				// Setting Not inverts the one-of term, so only rows whose column value is outside
				// the excluded list remain.
				terms
					.AddOneOfTerm(
						tableAlias,
						applicabilityTableColumn,
						excludedIds)
					.Not = true;
			}
		}

		/// <summary>
		/// Runs the inclusion query, plus the option filter when the product has options, and
		/// returns an unexecuted query for records of the same group and reference whose object is
		/// not in that list. An object with any matching record is therefore never excluded, even
		/// when its other records do not match.
		/// </summary>
		internal static SelectQueryBuilder GetExcludedIds(
			ApplicabilitySettingsData applicabilitySettingsData,
			ParameterGroup recordsGroup,
			ParameterGroup objectsGroup,
			ParameterGroup optionRecordsGroup,
			ApplicabilityGroupType applicabilityGroupType,
			DatabaseGateway database)
		{
			var includedObjectIds = CreateIncludedSelectQuery(applicabilitySettingsData, recordsGroup, objectsGroup, applicabilityGroupType, database)
				.Get<List<int>>();

			// Without product option data, the included list is used exactly as the inclusion
			// query returned it.
			if (!applicabilitySettingsData.ProductOptionData.IsNullOrEmpty())
				includedObjectIds = ExcludeObjectIdsByOptions(applicabilitySettingsData, includedObjectIds, optionRecordsGroup, objectsGroup, applicabilityGroupType, database);

			var query = SelectQueryBuilder.Create(recordsGroup, _excludedQueryAlias, database)
				.SetQueryName("A1DC304E-4459-4CC8-AE6F-BDDBC74EEE4F")
				.AddField(ApplicabilityFields.LinkedObjectID)
				.WithTerm(ApplicabilityFields.ApplicabilityGroup, OperationType.Equal, (int)applicabilityGroupType)
				.WithTerm(ApplicabilityFields.ReferenceID, OperationType.Equal, GetGroupId(applicabilitySettingsData, applicabilityGroupType))
				.WithNotOneOfTerm(ApplicabilityFields.LinkedObjectID, includedObjectIds);

			AppendDesignContextAndFilterDateQuery(query, applicabilitySettingsData, objectsGroup, database);

			return query;
		}

		/// <summary>
		/// Returns one row per linked object, grouped by LinkedObjectID. Records must belong to the
		/// requested group and reference, have an action other than 4, and have a structure variant
		/// among the loading variants.
		/// </summary>
		private static SelectQueryBuilder CreateIncludedSelectQuery(
			ApplicabilitySettingsData applicabilitySettingsData,
			ParameterGroup recordsGroup,
			ParameterGroup objectsGroup,
			ApplicabilityGroupType applicabilityGroupType,
			DatabaseGateway database)
		{
			var query = SelectQueryBuilder.Create(recordsGroup, _includedQueryAlias, database)
				.SetQueryName("FA07B217-C4C8-447A-BC51-EEC54B8B52C7")
				.AddField(ApplicabilityFields.LinkedObjectID)
				.WithTerm(ApplicabilityFields.ReferenceID, OperationType.Equal, GetGroupId(applicabilitySettingsData, applicabilityGroupType))
				.WithTerm(ApplicabilityFields.ApplicabilityAction, OperationType.NotEqual, 4)
				.WithTerm(ApplicabilityFields.ApplicabilityGroup, OperationType.Equal, (int)applicabilityGroupType)
				.WithOneOfTerm(ApplicabilityFields.StructureVariantID, applicabilitySettingsData.LoadingStructureVariants)
				.AddGroup(ApplicabilityFields.LinkedObjectID);

			// A non-zero project ID matches records of that project and records with project 0, so
			// records without a project apply to every project. A zero project ID adds no
			// restriction.
			if (applicabilitySettingsData.ProjectID != _defaultIDValue)
				query.WithOneOfTerm(ApplicabilityFields.ProjectID, new[] { applicabilitySettingsData.ProjectID, _defaultIDValue });

			// Products follow the same rule: the given product or records with product 0.
			if (applicabilitySettingsData.ProductID != _defaultIDValue)
				query.WithOneOfTerm(ApplicabilityFields.ProductID, new[] { applicabilitySettingsData.ProductID, _defaultIDValue });

			if (!applicabilitySettingsData.ModificationString.IsNullOrEmpty())
			{
				// Modification matches, as an OR, when the stored value equals one of the prefix
				// chains or matches the LIKE operand. That operand is lowercased and gets no
				// leading or trailing wildcard.
				var modificationTerms = query.Where.AddBlock(LogicalOperatorType.Or);
				modificationTerms.AddOneOfTerm(ApplicabilityFields.Modification, GetSearchChains(query, applicabilitySettingsData.ModificationString));
				modificationTerms.AddTerm(ApplicabilityFields.Modification, OperationType.Like, query.Escape(database.SystemFunctions.PrepareOperandForLike(applicabilitySettingsData.ModificationString?.ToLowerInvariant(), addStart: false, addEnd: false)));
			}

			// The design number takes precedence, so at most one range check is applied. The range
			// must contain the number, and HAVING MIN(ApplicabilityAction) > 1 keeps an object
			// only when none of its matching records has an action of 1 or lower.
			if (applicabilitySettingsData.ApplyProductDesignNumber)
			{
				query.WithTerm(ApplicabilityFields.StartNumberOfRange, OperationType.LessThanOrEqual, applicabilitySettingsData.DesignNumber);
				query.WithTerm(ApplicabilityFields.EndNumberOfRange, OperationType.GreaterThanOrEqual, applicabilitySettingsData.DesignNumber);
				query.Having.AddTerm(database.SystemFunctions.Min(database.Naming.GetFieldName(ApplicabilityFields.ApplicabilityAction)), OperationType.GreaterThan, 1);
			}
			else
			if (applicabilitySettingsData.ApplyProductVersionNumber)
			{
				query.WithTerm(ApplicabilityFields.StartVersionOfRange, OperationType.LessThanOrEqual, applicabilitySettingsData.VersionNumber);
				query.WithTerm(ApplicabilityFields.EndVersionOfRange, OperationType.GreaterThanOrEqual, applicabilitySettingsData.VersionNumber);
				query.Having.AddTerm(database.SystemFunctions.Min(database.Naming.GetFieldName(ApplicabilityFields.ApplicabilityAction)), OperationType.GreaterThan, 1);
			}

			AppendDesignContextAndFilterDateQuery(query, applicabilitySettingsData, objectsGroup, database);

			return query;
		}

		/// <summary>
		/// Reads the option codes of records that belong to already included objects and tests each
		/// row against the product options. IDs of failing rows are removed before IDs of passing
		/// rows are added back. An object with at least one passing row therefore stays, objects
		/// without option rows stay unchanged, and the hash set removes duplicates.
		/// </summary>
		private static List<int> ExcludeObjectIdsByOptions(
			ApplicabilitySettingsData applicabilitySettingsData,
			List<int> includedObjectIds,
			ParameterGroup optionRecordsGroup,
			ParameterGroup objectsGroup,
			ApplicabilityGroupType applicabilityGroupType,
			DatabaseGateway database)
		{
			var includedObjectIdsHashSet = new HashSet<int>(includedObjectIds);
			var query = SelectQueryBuilder.Create(optionRecordsGroup, _optionsQueryAlias, database)
				.SetQueryName("EB75791B-C409-4D0A-84C5-D431AD1C7C5A")
				.AddField(ApplicabilityFields.OptionCodes)
				.AddField(ApplicabilityFields.OptionValueCodes)
				.AddField(ApplicabilityFields.LinkedObjectID)
				.WithTerm(ApplicabilityFields.ReferenceID, OperationType.Equal, GetGroupId(applicabilitySettingsData, applicabilityGroupType))
				.WithTerm(ApplicabilityFields.ApplicabilityGroup, OperationType.Equal, (int)applicabilityGroupType)
				.WithOneOfTerm(ApplicabilityFields.LinkedObjectID, includedObjectIds);

			AppendDesignContextAndFilterDateQuery(query, applicabilitySettingsData, objectsGroup, database);

			var queryResult = query.ExecuteListTuple<string, string, int>();
			var resultObjectIds = new List<int>(queryResult.Count);
			var excludedObjectIds = new List<int>(queryResult.Count);
			// Only options with at least one enabled value take part in the check. The sequence is
			// lazy and is evaluated again on each use inside IsIncludedByOptions.
			var optionsWithValues = applicabilitySettingsData.ProductOptionData
				.Where(o => o.Value.Any(v => v.Value))
				.Select(o => o.Key);

			foreach (var (options, optionValues, linkedObjectId) in queryResult)
			{
				var currentOptionData = GetOptionData(options, optionValues, applicabilitySettingsData.ProductOptionData);

				if (IsIncludedByOptions(optionsWithValues, currentOptionData, applicabilitySettingsData.ProductOptionData))
					resultObjectIds.Add(linkedObjectId);
				else
					excludedObjectIds.Add(linkedObjectId);
			}

			includedObjectIdsHashSet.RemoveRange(excludedObjectIds);
			includedObjectIdsHashSet.AddRange(resultObjectIds);

			return includedObjectIdsHashSet.ToList();
		}

		/// <summary>
		/// Left-joins the query to a distinct subquery of object IDs under the designContext alias,
		/// matching ObjectID to ID. A null context adds no context term, and a zero context
		/// requires MaxDesignContext 0. Any other context requires an open context and links rows
		/// through the recursive CTE below.
		/// </summary>
		private static void AppendDesignContextAndFilterDateQuery(SelectQueryBuilder query, ApplicabilitySettingsData applicabilitySettingsData, ParameterGroup objectsGroup, DatabaseGateway database)
		{
			var contextQuery = SelectQueryBuilder.Create(objectsGroup, _designContextAlias, database)
				.Distinct()
				.AddField(SystemFields.ID);

			if (applicabilitySettingsData.FilterDate != null)
				AppendFilterDateQuery(contextQuery, applicabilitySettingsData.FilterDate, database);

			if (applicabilitySettingsData.DesignContextID != null)
			{
				if (applicabilitySettingsData.DesignContextID == _defaultIDValue)
				{
					contextQuery.WithTerm(SystemFields.MaxDesignContext, OperationType.Equal, _defaultIDValue);
				}
				else
				{
					contextQuery.WithTerm(_designContextAlias, SystemFields.ClosedDesignContext, OperationType.Equal, _defaultIDValue);

					// The CTE yields, for each linked object, the highest MaxDesignContext among
					// the IDs in _designContextHierarchy. That list is read as it stands on this
					// thread, so FillDesignContextHierarchy must already have run for the same
					// context.
					var commonTableExpressionName = database.Naming.GetTableName("maxContextCTE", true);
					const string maxDesignContextColumnName = "maxDesignContextId";
					var cteQuery = contextQuery.CreateRecursiveQuery(commonTableExpressionName);
					cteQuery.AddField(ApplicabilityFields.LinkedObjectID);
					cteQuery.AddField(maxDesignContextColumnName);

					var recursiveQuery = SelectQueryBuilder
							.Create(objectsGroup, commonTableExpressionName, database)
							.AddField(ApplicabilityFields.LinkedObjectID)
							.AddValueField(database.SystemFunctions.Max(database.Naming.GetFieldName(SystemFields.MaxDesignContext)), maxDesignContextColumnName)
							.WithOneOfTerm(SystemFields.MaxDesignContext, _designContextHierarchy)
							.AddGroup(ApplicabilityFields.LinkedObjectID);

					if (applicabilitySettingsData.FilterDate != null)
						AppendFilterDateQuery(recursiveQuery, applicabilitySettingsData.FilterDate, database);

					// A subquery row finds a CTE match only when its MaxDesignContext equals the
					// maximum computed for its linked object.
					var joinTerms = contextQuery.AddJoin(commonTableExpressionName, JoinType.LeftOuter).On
						.AddBlock(LogicalOperatorType.And);
					joinTerms.AddTermEquals(contextQuery.TableAlias, ApplicabilityFields.LinkedObjectID, commonTableExpressionName, ApplicabilityFields.LinkedObjectID);
					joinTerms.AddTermEquals(contextQuery.TableAlias, SystemFields.MaxDesignContext, commonTableExpressionName, maxDesignContextColumnName);

					cteQuery.RecursiveUnion.AddSelectQuery(recursiveQuery, true);
				}
			}

			query.AddJoinQuery(contextQuery, _designContextAlias, JoinType.LeftOuter).On
				.AddTermEquals(query.TableAlias, SystemFields.ObjectID, _designContextAlias, SystemFields.ID);
		}
		/// <summary>
		/// Keeps rows modified on or before the filter date that are still open (ClosedDate null)
		/// or closed after it. A row closed exactly on the date fails, because the close must be
		/// strictly later.
		/// </summary>
		private static void AppendFilterDateQuery(SelectQueryBuilder query, DateTime? filterDate, DatabaseGateway database)
		{
			query.WithTerm(SystemFields.ModifiedDate, OperationType.LessThanOrEqual, database.ValuesManager.Escape(filterDate));
			var groups = query.Where.AddBlock(LogicalOperatorType.Or);

			groups.AddTerm(SystemFields.ClosedDate, OperationType.GreaterThan, database.ValuesManager.Escape(filterDate));
			groups.AddTerm(SystemFields.ClosedDate, OperationType.Is, database.ValuesManager.NullValueString);
		}

		/// <summary>
		/// The hierarchy is cached in a static field and reused when the last, highest ID matches
		/// the requested context; each thread keeps its own list.
		/// </summary>
		private static void FillDesignContextHierarchy(int designContextId, DatabaseGateway database)
		{
			// Because the list is sorted after loading, Last is its largest ID, and the cache
			// check compares the requested context with the top of the cached hierarchy.
			if (!_designContextHierarchy.IsNullOrEmpty() && _designContextHierarchy.Last() == designContextId)
				return;

			const string queryName = "DesignContextHierarchy";
			var tableName = database.Naming.GetTableName(queryName, true);
			var query = SelectQueryBuilder.Create(tableName, string.Empty, database, false, true)
								.AddField(SystemFields.ID);

			// The gateway supplies the CTE that produces the hierarchy rows, and the outer query
			// reads their ID column.
			DesignContextsGateway.AddGetDesignContextHierarchyCte(designContextId, tableName, database, query, true);

			_designContextHierarchy = query.ExecuteList<int>(0, false);
			_designContextHierarchy.Sort();
		}

		/// <summary>
		/// Builds every slash-separated prefix plus an empty string: "A/B/C" yields "", "A", "A/B"
		/// and "A/B/C". The empty entry lets records with an empty modification match any requested
		/// modification.
		/// </summary>
		private static List<string> GetSearchChains(SelectQueryBuilder query, string searchString)
		{
			var modificationParts = searchString.Split('/');
			var result = new List<string>(modificationParts.Length)
			{
				string.Empty
			};

			var builder = new StringBuilder();

			foreach (var modification in modificationParts)
			{
				builder.Append(modification);
				result.Add(builder.ToString());
				builder.Append('/');
			}

			return result;
		}

		/// <summary>
		/// Hierarchy groups use HierarchyGroupID, and every other group type falls back to
		/// ReferenceGroupID.
		/// </summary>
		private static int GetGroupId(ApplicabilitySettingsData applicabilitySettingsData, ApplicabilityGroupType applicabilityGroupType)
		{
			return applicabilityGroupType switch
			{
				ApplicabilityGroupType.Hierarchy => applicabilitySettingsData.HierarchyGroupID,
				_ => applicabilitySettingsData.ReferenceGroupID,
			};
		}

		/// <summary>
		/// Maps each option of a record that the product knows, with a non-empty value map, to the
		/// product values the record mentions. A bare code gives true, a code prefixed with "!"
		/// gives false, and unmentioned values are left out. For example, product values {x, y} and
		/// record values ["x", "!y"] give {x: true, y: false}.
		/// </summary>
		private static Dictionary<string, Dictionary<string, bool>> GetOptionData(string optionString, string optionValueString, Dictionary<string, Dictionary<string, bool>> productOptionData)
		{
			var options = ParseDataString(optionString);
			var optionValues = ParseDataString(optionValueString);
			var data = new Dictionary<string, Dictionary<string, bool>>(options.Count);

			foreach (var option in options)
			{
				if (productOptionData.TryGetValue(option, out var optionValueData) && !optionValueData.IsEmpty())
				{
					var optionValueDictionary = new Dictionary<string, bool>(optionValueData.Count);
					foreach (var kvp in optionValueData)
					{
						if (optionValues.Contains(kvp.Key))
							optionValueDictionary.Add(kvp.Key, true);
						else if (optionValues.Contains("!" + kvp.Key))
							optionValueDictionary.Add(kvp.Key, false);
					}

					data.Add(option, optionValueDictionary);
				}
			}

			return data;
		}

		/// <summary>
		/// A row passes unless, for some option with enabled product values, it requires a value
		/// the product has not enabled or it negates every enabled value. With x enabled and y
		/// disabled, "x" passes, "y" fails the first test, "!x" fails the second, and "!y" passes.
		/// </summary>
		private static bool IsIncludedByOptions(IEnumerable<string> options, Dictionary<string, Dictionary<string, bool>> currentOptionData, Dictionary<string, Dictionary<string, bool>> productOptionData)
		{
			foreach (var option in currentOptionData.Where(o => options.Contains(o.Key)))
			{
				FillOptionValues(option.Value, out var currentOptionValuesArray, out var currentNotOptionValuesArray);
				// The indexer lookup cannot throw here, because GetOptionData keeps only keys
				// found in productOptionData.
				var avalablOptionValues = productOptionData[option.Key].Where(v => v.Value).Select(v => v.Key);

				if (currentOptionValuesArray.Any(v => !avalablOptionValues.Contains(v)))
					return false;

				if (avalablOptionValues.All(currentNotOptionValuesArray.Contains))
					return false;
			}

			return true;
		}

		private static void FillOptionValues(Dictionary<string, bool> data, out List<string> values, out List<string> notValues)
		{
			values = new List<string>(data.Count);
			notValues = new List<string>(data.Count);

			foreach (var o in data)
			{
				if (o.Value)
					values.Add(o.Key);
				else
					notValues.Add(o.Key);
			}
		}
		
		/// <summary>
		/// Null or empty input gives an empty list, and empty segments from adjacent or trailing
		/// separators are dropped.
		/// </summary>
		private static List<string> ParseDataString(string dataString)
		{
			if (dataString.IsNullOrEmpty())
				return new List<string>();

			return dataString.Split(_splitter)
							 .Where(o => !o.IsEmpty())
							 .ToList();
		}

		/// <summary>
		/// Zero is treated as no ID: it turns off the project and product filters and marks records
		/// that apply to any project or product.
		/// </summary>
		private static readonly int _defaultIDValue = 0;
		private static readonly char _splitter = '\x1F';
		private static readonly string _designContextAlias = "designContext";
		private static readonly string _includedQueryAlias = "includedQuery";
		private static readonly string _excludedQueryAlias = "excludedQuery";
		private static readonly string _optionsQueryAlias = "optionsQueryAlias";
		[ThreadStatic]
		private static List<int> _designContextHierarchy = null;
	}
}
