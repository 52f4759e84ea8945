/*
 * Builds SQL fragments that filter reference-data rows by where they sit in a hierarchy: objects
 * reached below or above the requested ObjectIds up to a depth limit, and all-children or
 * all-parents link filters. AddRecursiveObjectIdsTerm fills a level-objects table from a seed
 * query and a one-step join query. It does this either as a recursive CTE on the query or as
 * temp-table queries queued in the pre/post engine, then ties a field to the collected ids through
 * an EXISTS term. GetComplexHierarchyLevelObjectsCoreType maps ComplexHierarchyParentId and
 * ComplexHierarchyInheritanceLevel to a level-objects kind. The children and parents filters
 * left-outer-join a template's distinct table onto the main query and test the joined id for null,
 * while AddSimpleHierarchyTerms handles simple hierarchies with direct terms or tree CTEs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using PrimaryKey = SelroLia.DOCs.Data.PrimaryKey;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	public abstract partial class BaseReferenceDataReader : PageReader<DynamicDataSet>
	{
		#region Methods

		/// <summary>
		/// Adds to termBlock an EXISTS over the objects reached from ObjectIds, walking down the
		/// hierarchy when isLevelDown and up otherwise. The table is built either as a recursive
		/// CTE on query or, under the pre/post engine, by queued temp-table queries, with mainQuery
		/// only touched on the upward engine path.
		/// </summary>
		private void AddRecursiveObjectIdsTerm(SelectQueryBuilder query, SelectQueryBuilder mainQuery, ParameterGroup mainGroup,
				ParameterGroup hierarchyGroup, TermBlock termBlock, string fullFieldName,
				bool isLevelDown)
		{
			bool isUsingPrePostQueriesEngine = IsUsingPrePostQueriesEngine();
			// Level number given to seed rows; each join step adds one to the level of the row it
			// came from.
			int cumulativeOperationsCount = 1;
			// Int32.MinValue, Int32.MaxValue and 0 mean no depth limit, so -3 gives a limit of 3
			// while 0 gives Int32.MaxValue. Excluding Int32.MinValue also keeps Math.Abs from
			// throwing OverflowException.
			bool addFilterTerms = ComplexHierarchyInheritanceLevel is not (Int32.MinValue or Int32.MaxValue or 0);
			int actualInheritanceLevel = addFilterTerms ?
					Math.Abs(ComplexHierarchyInheritanceLevel) : Int32.MaxValue;

			int mainGroupId = ((PrimaryKey)mainGroup.Key).Id;
			string digitalStructureName = GetDigitalStructureName(mainGroupId);
			// A non-empty digital structure name means parent/object pairs are read from that
			// structure instead of from hierarchyGroup.
			bool isDigitalStructure = !String.IsNullOrEmpty(digitalStructureName);

			string mainGroupAlias = Alias(mainGroup);
			string hierarchyAlias = Alias(hierarchyGroup);
			string digitalStructureAlias = AliasBuilder.BuildForDigitalStructure(mainGroup);

			string parentIdName = Field("Ref_s_ParentID");
			string objectIdName = Field("Ref_s_ObjectID");
			string levelName = Field("Level");

			// Alias and id column the non-recursive builder uses to read objects, chosen to match
			// whichever source supplies the pairs.
			string objectsGroupAlias;
			string objectsIdColumnName;
			if (isDigitalStructure)
			{
				objectsGroupAlias = digitalStructureAlias;
				objectsIdColumnName = objectIdName;
			}
			else
			{
				objectsGroupAlias = hierarchyAlias;
				objectsIdColumnName = Field(SystemFields.ObjectId);//Ref_s_ObjectID
			}

			// Globally unique names let several hierarchy filters coexist in one statement without
			// clashing table or alias names.
			string levelObjectsTable = UniqueNaming.GenerateGlobalUniqueAlias("LevelObjectsRecursive");
			string levelObjectsAlias = UniqueNaming.GenerateGlobalUniqueAlias("LO");

			// Under the engine the table is a real temporary table; otherwise the name is only the
			// CTE name, quoted as a field.
			if (isUsingPrePostQueriesEngine)
			{
				levelObjectsTable = Database.GetTempTableName(levelObjectsTable);
			}
			else
			{
				levelObjectsTable = Field(levelObjectsTable);
			}

			PrePostReaderQueriesEngine engine = QueryData.PrePostReaderQueriesEngine;

			SelectQueryBuilder explicitObjectsQuery;

			string nextFieldName;
			string hierarchyFieldName;
			// Downward seed: the requested objects themselves with parent 0, restricted by the
			// main group terms. The next step joins hierarchy rows whose parent equals an object
			// already collected.
			if (isLevelDown)
			{
				explicitObjectsQuery = SelectQueryBuilder.Create(mainGroup, mainGroupAlias, Database)
						.AddValueField(0, parentIdName)
						.AddField(mainGroupAlias, SystemFields.Id, objectIdName)
						.WithOneOfTerm(SystemFields.Id, ObjectIds);

				AddTerms(mainGroup, mainGroupAlias, explicitObjectsQuery, explicitObjectsQuery.Where);

				nextFieldName = Field(objectIdName);
				hierarchyFieldName = isDigitalStructure ? parentIdName : Field(SystemFields.ParentId);
			}
			else
			{
				if (isDigitalStructure)
				{
					explicitObjectsQuery = SelectQueryBuilder.Create(digitalStructureName, String.Empty, Database)
							.AddField(parentIdName)
							.AddField(objectIdName);

					explicitObjectsQuery.WithOneOfTerm(objectIdName, ObjectIds);

					hierarchyFieldName = objectIdName;
				}
				else
				{
					explicitObjectsQuery = SelectQueryBuilder.Create(hierarchyGroup, hierarchyAlias, Database)
							.AddField(hierarchyAlias, SystemFields.ParentId, parentIdName)
							.AddField(hierarchyAlias, SystemFields.ObjectId, objectIdName);

					TermBlock explicitObjectsTermBlock = explicitObjectsQuery.Where;
					AddHierarchyTerms(mainGroup, explicitObjectsTermBlock, hierarchyAlias);

					explicitObjectsQuery.WithOneOfTerm(hierarchyAlias, SystemFields.ObjectId, ObjectIds);

					hierarchyFieldName = Field(SystemFields.ObjectId);
				}

				nextFieldName = parentIdName;
			}

			// Recursive step reading the level-objects table; each row it produces is one level
			// further from the seed.
			SelectQueryBuilder nextJoinQuery = SelectQueryBuilder.Create(levelObjectsTable, levelObjectsAlias, Database, isTemporaryTable: true);

			if (isDigitalStructure)
			{
				CommonQueriesBuilder.CreateDigitalStructureHierarchyJoin(nextJoinQuery, mainGroup, levelObjectsAlias, null,
						digitalStructureName, digitalStructureAlias, Field(nextFieldName), Field(hierarchyFieldName),
						false, false, null);

				nextJoinQuery.AddField(digitalStructureAlias, parentIdName)
						.AddField(digitalStructureAlias, objectIdName);
			}
			else
			{
				CommonQueriesBuilder.AddJoinWithHierarchyGroup(mainGroup, hierarchyAlias, nextJoinQuery, this, null, null,
						Field(levelObjectsAlias, nextFieldName), Field(hierarchyAlias, hierarchyFieldName),
						true, JoinType.Inner);

				nextJoinQuery.AddField(hierarchyAlias, SystemFields.ParentId)
						.AddField(hierarchyAlias, SystemFields.ObjectId);
			}

			// A Level column is produced whenever a depth limit applies or the engine is used,
			// since the non-recursive builder is given the start level and the limit.
			bool addIncrementBasedFilterTerms = (addFilterTerms || isUsingPrePostQueriesEngine);

			if (addIncrementBasedFilterTerms)
			{
				string leftName = Field(levelObjectsAlias, levelName);

				explicitObjectsQuery.AddValueField(cumulativeOperationsCount, levelName);
				// Each step writes its source level plus one, e.g. seeds at 1, their neighbours at
				// 2, the next ring at 3.
				nextJoinQuery.AddValueField(leftName + "+1", levelName, false);


				// In CTE mode the limit is applied in SQL: seeds only pass if 1 <= limit, and a
				// row is only expanded while its level is below the limit, so a limit of 2 yields
				// levels 1 and 2.
				if (addFilterTerms && !isUsingPrePostQueriesEngine)
				{
					explicitObjectsQuery.Where.Add(new Term(cumulativeOperationsCount.ToString(),
							OperationType.LessThanOrEqual, actualInheritanceLevel));

					nextJoinQuery.WithTerm(levelObjectsAlias, leftName, OperationType.LessThan, actualInheritanceLevel);
				}
			}

			if (isUsingPrePostQueriesEngine)
			{
				// The seed query creates and fills the temp table before the non-recursive query
				// is queued, so that query finds it populated.
				engine.AddCreateTempTableQuery(explicitObjectsQuery, levelObjectsTable, needPrepareName: true);

				List<Query> nonRecursiveQueries = NonRecursiveQueriesHelper.BuildNonRecursiveCteQueries(Database,
						null, nextJoinQuery, objectsGroupAlias, objectsIdColumnName, levelObjectsTable, objectIdName, true,
						cumulativeOperationsCount, actualInheritanceLevel);

				// Exactly one query is expected from the builder; any other count throws.
				if (nonRecursiveQueries.Count != 1)
				{
					throw new InvalidOperationException("nonRecursiveQueries");
				}

				engine.AddQuery(nonRecursiveQueries[0], true, true);

				// For upward walks the engine also queues a drop of the table named
				// digitalStructureName. The main query receives the digital structure CTE, copied
				// under that name on Oracle and added directly elsewhere.
				if (false == isLevelDown)
				{
					engine.AddQuery(new DropTableQueryBuilder(digitalStructureName, Database, true, true), true, true);

					CTEQueryBuilder digitalStructureCteQuery = GetDigitalStructureCteQuery(mainGroupId);

					if (DatabaseServer == DatabaseServerType.Oracle)
					{
						mainQuery.RecursiveQueries.AddCteQueryWithCopy(digitalStructureCteQuery, digitalStructureName);
					}
					else
					{
						mainQuery.RecursiveQueries.AddCteQuery(digitalStructureCteQuery);
					}
				}
			}
			else
			{
				// Without the engine, the anchor is the seed query and the recursive member is the
				// join query, combined by the union. The Level column is declared only when a
				// depth limit applies.
				CTEQueryBuilder recursiveQuery = query.CreateRecursiveQuery(levelObjectsTable)
						.AddField(parentIdName)
						.AddField(objectIdName);

				if (addFilterTerms)
				{
					recursiveQuery.AddField(levelName);
				}

				Union union = recursiveQuery.RecursiveUnion;
				union.AddSelectQuery(explicitObjectsQuery, true);
				union.AddSelectQuery(nextJoinQuery, true);
			}

			// A fresh alias keeps the outer EXISTS from colliding with the alias used inside the
			// recursive step.
			levelObjectsAlias = UniqueNaming.GenerateGlobalUniqueAlias("LO");

			// SELECT 1 from the level table where the object id equals fullFieldName, so the term
			// holds for any row whose field value is among the collected ids.
			SelectQueryBuilder filterTermsQuery = SelectQueryBuilder
					.Create(levelObjectsTable, levelObjectsAlias, Database, isTemporaryTable: true)
					.AddValueField(1)
					.WithTerm(levelObjectsAlias, objectIdName, OperationType.Equal, fullFieldName);

			termBlock.AddOneOfExistsTerm(filterTermsQuery);
		}

		/// <summary>
		/// Examples: level 1 or -1 with parent 0 gives Root; level 1 with parent 5 gives LevelDown;
		/// level -1 with parent 5 gives LevelUp; level 0 with parent 0 gives All. Level 0 with
		/// parent 5, level 3 or Int32.MaxValue gives AllLevelDown, while level -3 or Int32.MinValue
		/// gives AllLevelUp.
		/// </summary>
		private ComplexHierarchyLevelObjectsType GetComplexHierarchyLevelObjectsCoreType()
		{
			// When level-objects queries are not allowed the result is None, whatever the parent
			// and level are.
			if (false == AllowLevelObjectsQuery)
			{
				return ComplexHierarchyLevelObjectsType.None;
			}

			bool parentIsRoot = ComplexHierarchyParentId == 0;
			bool allLevels = ComplexHierarchyInheritanceLevel == 0;

			if (ComplexHierarchyInheritanceLevel is not (Int32.MinValue or Int32.MaxValue) &&
					Math.Abs(ComplexHierarchyInheritanceLevel) == 1)
			{
				if (parentIsRoot)
				{
					return ComplexHierarchyLevelObjectsType.Root;
				}

				if (ComplexHierarchyInheritanceLevel >= 0)
				{
					return ComplexHierarchyLevelObjectsType.LevelDown;
				}

				return ComplexHierarchyLevelObjectsType.LevelUp;
			}

			if (parentIsRoot && allLevels)
			{
				return ComplexHierarchyLevelObjectsType.All;
			}

			if (ComplexHierarchyInheritanceLevel >= 0)
			{
				return ComplexHierarchyLevelObjectsType.AllLevelDown;
			}

			return ComplexHierarchyLevelObjectsType.AllLevelUp;
		}

		/// <summary>
		/// Takes a children template from the hierarchy or tree filter builder and left-outer-joins
		/// its distinct children table onto the main query. It then adds a null test on the joined
		/// id to a new block in levelTermBlock and returns the template result.
		/// </summary>
		private AllChildrenFilterResult AddAllChildrenFilterTerms(SearchFieldParameterContext context,
				TermBlock levelTermBlock, bool nonRecursiveSearch, bool isComplexHierarchy)
		{
			ParameterGroup mainGroup = context.PathItemsInfo.PreparedParameterGroups[0];
			ParameterGroup currentGroup = context.CurrentGroup;
			ParameterGroupType currentGroupType = currentGroup.GroupType;

			DatabaseValuesManager databaseValues = Database.ValuesManager;

			AllChildrenFilterResult allChildrenResult = isComplexHierarchy ?
					AllChildrenHierarchyFilter.BuildQueryTemplate(context, nonRecursiveSearch) :
					AllChildrenTreeFilter.BuildQueryTemplate(context);

			string filterHierarchyByAlias = null;

			bool isSimpleHierarchy = mainGroup.HierarchyType == ParameterGroupHierarchyType.Simple;
			// Marks a direct one-level request (±1) on a non-simple hierarchy.
			bool specialLevelExists = ComplexHierarchyInheritanceLevel is not Int32.MinValue &&
					(Math.Abs(ComplexHierarchyInheritanceLevel) == 1) && !isSimpleHierarchy;

			bool objectIdBasedJoin = ComplexHierarchyParentId != 0;
			bool isDenyOperation = context.IsNegativeLinkOperationForAll;

			// A deny filter uses OR, so its null test can be widened by the childless-objects
			// term; an allow filter uses AND.
			TermBlock levelFilteringTermBlock = levelTermBlock.AddBlock(
					isDenyOperation ? LogicalOperatorType.Or : LogicalOperatorType.And);

			BaseReferenceDataReader owner = context.Owner;
			SelectQueryBuilder mainQuery = context.Args.Query;

			RecursiveFilterLocation recursiveFilterLocation = context.PathItemsInfo.RecursiveFilterLocation;
			// RecursiveFilterLocation picks where the join attaches: after a link or on a linked
			// object it is the last reference join or the search field's alias, otherwise the
			// template's main group alias.
			bool isFailedOptimizedByLinkFilter = (recursiveFilterLocation == RecursiveFilterLocation.AfterLink);
			bool isLinkedObjectType = (recursiveFilterLocation == RecursiveFilterLocation.LinkedObject);
			// Holds only when the context reports link optimization and the filter sits after the
			// link; the join then compares against the search field's parameter name instead of a
			// column.
			bool isOptimizedByLink = context.IsOptimizedByLink & isFailedOptimizedByLinkFilter;

			string joinTargetTableAlias;
			if (isFailedOptimizedByLinkFilter || isLinkedObjectType)
			{
				bool parameterIsRemarks = isLinkedObjectType || currentGroupType is ParameterGroupType.Link or
						ParameterGroupType.Reference;

				if (parameterIsRemarks || currentGroup.Key.Guid == SystemParameterGroups.Remarks)
				{
					joinTargetTableAlias = mainQuery.JoinsMapping.LastReferenceJoinAlias;
				}
				else
				{
					SearchFieldResult searchFieldResult = context.SearchFieldResult;

					joinTargetTableAlias = searchFieldResult.Alias;

					if (isOptimizedByLink)
					{
						filterHierarchyByAlias = searchFieldResult.ParameterName;
					}
				}
			}
			else
			{
				joinTargetTableAlias = allChildrenResult.MainGroupAlias;
			}

			AllChildrenByLinkFilterResult byLinkResult = allChildrenResult as AllChildrenByLinkFilterResult;

			// A by-link result supplies its own distinct children table; otherwise the table name
			// is derived from the template's distinct full table.
			string explicitchildsTable = byLinkResult != null ?
					byLinkResult.DisctinctAppropriateObjectsChildsTable :
					allChildrenResult.Names.GetAdditionalName(allChildrenResult.DistinctFullAppropriateObjectsTable);

			string appropriateObjectIdFieldName = ((isSimpleHierarchy || context.FilterByHierarchyTable) ?
					SystemFields.RecordId :
					SystemFields.ObjectId).EnumToString();

			// Record ids (Ref_s_PK) are matched for simple hierarchies or hierarchy-table
			// filtering unless link-optimized; otherwise object ids are matched.
			string filterByIdName = 
					(false == isOptimizedByLink) && (isSimpleHierarchy || context.FilterByHierarchyTable) ?
					"Ref_s_PK" :
					"Ref_s_ObjectID";

			string explicitChildsIdName = filterByIdName;
			bool isAppropriateObjectIdForHierarchyFilter = false;

			// When filtering by the hierarchy table with a hierarchy alias available, the join
			// matches Hier_s_PK against the hierarchy row and ties Ref_s_PK to the main record.
			// This applies when joining by object id or when no one-level request exists.
			if (context.FilterByHierarchyTable && (objectIdBasedJoin || (false == specialLevelExists)) &&
					String.IsNullOrEmpty(allChildrenResult.MainGroupHierarchyAlias) == false)
			{
				isAppropriateObjectIdForHierarchyFilter = true;

				filterByIdName = "Hier_s_PK";
				joinTargetTableAlias = allChildrenResult.MainGroupHierarchyAlias;
				explicitChildsIdName = "Ref_s_PK";
			}

			if (filterHierarchyByAlias == null)
			{
				filterHierarchyByAlias = Field(joinTargetTableAlias, appropriateObjectIdFieldName);
			}

			// A left outer join keeps every main row; the IS NULL / IS NOT NULL test below decides
			// which rows survive.
			Join appropriateObjectsJoin = mainQuery.AddJoin(explicitchildsTable, explicitchildsTable,
					JoinType.LeftOuter, true);

			string appropriateObjectIdExpression = Field(explicitchildsTable, filterByIdName);
			string explicitObjectsItemIdExpression = Field(explicitchildsTable, explicitChildsIdName);

			// The OR block lets children rows whose Hier_s_PK is null match any hierarchy row,
			// while the separate AND'd term ties the row to the main record's RecordId.
			if (isAppropriateObjectIdForHierarchyFilter)
			{
				TermBlock onAppropriateObjectIdForHierarchyFilterTermBlock = appropriateObjectsJoin.On.AddBlock(LogicalOperatorType.Or);
				onAppropriateObjectIdForHierarchyFilterTermBlock.AddTerm(
						appropriateObjectIdExpression,
						OperationType.Equal,
						EscapedValue.Create(filterHierarchyByAlias, filterHierarchyByAlias));

				onAppropriateObjectIdForHierarchyFilterTermBlock.AddTerm(
						appropriateObjectIdExpression,
						OperationType.Is,
						databaseValues.EscapedNullValueString);

				appropriateObjectsJoin.On.AddTerm(explicitObjectsItemIdExpression,
						OperationType.Equal, Field(allChildrenResult.MainGroupAlias, SystemFields.RecordId));
			}
			else
			{
				appropriateObjectsJoin.On.AddTerm(appropriateObjectIdExpression, OperationType.Equal,
						filterHierarchyByAlias);
			}

			// An allow filter keeps rows that found a matching child entry (IS NOT NULL); a deny
			// filter keeps rows that found none (IS NULL).
			OperationType comparisonOperationType = isDenyOperation ?
					OperationType.Is :
					OperationType.IsNot;

			levelFilteringTermBlock.AddTerm(explicitObjectsItemIdExpression,
					comparisonOperationType, databaseValues.NullValueString);

			// For deny, objects that are nobody's parent are OR'd in as well, so they pass the
			// filter too.
			if (isDenyOperation)
			{
				ParameterGroup resultHierarchyGroup = isComplexHierarchy ?
								allChildrenResult.MainGroupHierarchy :
								allChildrenResult.MainGroup;

				string digitalStructureName = owner.GetDigitalStructureName(
						((PrimaryKey)resultHierarchyGroup.Key).Id);

				AddTermForChildlessObjects(mainGroup, resultHierarchyGroup, levelFilteringTermBlock,
						joinTargetTableAlias, context, isComplexHierarchy, digitalStructureName);
			}

			return allChildrenResult;
		}

		/// <summary>
		/// Adds a NOT IN term: the target's ObjectId must not appear among the ParentId values of
		/// the result hierarchy group. With a digital structure, the group is joined to it by
		/// hierarchy link number for complex hierarchies or by object id for trees. Otherwise the
		/// group is read directly, restricted by hierarchy or main terms.
		/// </summary>
		private static void AddTermForChildlessObjects(ParameterGroup mainGroup,
				ParameterGroup resultHierarchyGroup, TermBlock searchQueryTermBlock,
				string searchQueryTargetTableAlias, SearchFieldParameterContext context,
				bool isComplexHierarchy, string digitalStructureName)
		{
			SelectQueryBuilder childlessObjectsQuery;

			string resultHierarchyGroupAlias = AliasBuilder.BuildForGroup(resultHierarchyGroup);
			BaseReferenceDataReader owner = context.Owner;
			DatabaseGateway database = owner.Database;

			if (digitalStructureName != null)
			{
				childlessObjectsQuery = SelectQueryBuilder.Create(digitalStructureName, digitalStructureName, database);

				if (isComplexHierarchy)
				{
					CommonQueriesBuilder.AddJoinWithHierarchyGroup(mainGroup, resultHierarchyGroupAlias, childlessObjectsQuery,
							context, null, resultHierarchyGroup,
							owner.Field(digitalStructureName, "Ref_s_HierarchyLinkID"),
							owner.Field(resultHierarchyGroup, SystemFields.LinkNumber),
							true, false);
				}
				else
				{
					CommonQueriesBuilder.AddJoinWithReference(resultHierarchyGroup, resultHierarchyGroupAlias,
							childlessObjectsQuery, context, null, owner.Field(digitalStructureName, "Ref_s_ObjectID"),
							owner.Field(resultHierarchyGroup, SystemFields.ObjectId),
							true);
				}
			}
			else
			{
				childlessObjectsQuery = SelectQueryBuilder.Create(resultHierarchyGroup, resultHierarchyGroupAlias,
						database);

				TermBlock hierarchyJoinTermBlock = childlessObjectsQuery.Where;

				if (isComplexHierarchy)
				{
					owner.AddHierarchyTerms(mainGroup, hierarchyJoinTermBlock, resultHierarchyGroupAlias);
				}
				else
				{
					owner.AddTerms(mainGroup, resultHierarchyGroupAlias, childlessObjectsQuery, hierarchyJoinTermBlock);
				}
			}
			childlessObjectsQuery.AddField(resultHierarchyGroupAlias, SystemFields.ParentId);

			// Setting Not turns the one-of test into NOT IN.
			searchQueryTermBlock.AddOneOfTerm(owner.Field(searchQueryTargetTableAlias, SystemFields.ObjectId),
					childlessObjectsQuery, false).Not = true;
		}

		/// <summary>
		/// Mirrors AddAllChildrenFilterTerms over the template's distinct parents table, with the
		/// same join and null test. It differs in that the hierarchy-table match ignores
		/// ComplexHierarchyParentId and a deny filter adds no childless-objects term.
		/// </summary>
		private AllParentsFilterResult AddAllParentsFilterTerms(SearchFieldParameterContext context,
				TermBlock levelTermBlock, bool nonRecursiveSearch, bool isComplexHierarchy)
		{
			ParameterGroup mainGroup = context.PathItemsInfo.PreparedParameterGroups[0];
			ParameterGroup currentGroup = context.CurrentGroup;
			ParameterGroupType currentGroupType = currentGroup.GroupType;

			DatabaseValuesManager databaseValues = Database.ValuesManager;

			AllParentsFilterResult allParentsResult = isComplexHierarchy ?
					AllParentsHierarchyFilter.BuildQueryTemplate(context, nonRecursiveSearch) :
					AllParentsTreeFilter.BuildQueryTemplate(context);

			string filterHierarchyByAlias = null;

			bool isSimpleHierarchy = mainGroup.HierarchyType == ParameterGroupHierarchyType.Simple;
			bool specialLevelExists = ComplexHierarchyInheritanceLevel is not Int32.MinValue &&
					(Math.Abs(ComplexHierarchyInheritanceLevel) == 1) && !isSimpleHierarchy;

			bool isDenyOperation = context.IsNegativeLinkOperationForAll;

			TermBlock levelFilteringTermBlock = levelTermBlock.AddBlock(
					isDenyOperation ? LogicalOperatorType.Or : LogicalOperatorType.And);

			SelectQueryBuilder mainQuery = context.Args.Query;

			RecursiveFilterLocation recursiveFilterLocation = context.PathItemsInfo.RecursiveFilterLocation;
			bool isFailedOptimizedByLinkFilter = (recursiveFilterLocation == RecursiveFilterLocation.AfterLink);
			bool isLinkedObjectType = (recursiveFilterLocation == RecursiveFilterLocation.LinkedObject);
			bool isOptimizedByLink = context.IsOptimizedByLink & isFailedOptimizedByLinkFilter;

			string joinTargetTableAlias;
			if (isFailedOptimizedByLinkFilter || isLinkedObjectType)
			{
				bool parameterIsRemarks = isLinkedObjectType || currentGroupType is ParameterGroupType.Link or
						ParameterGroupType.Reference;

				if (parameterIsRemarks || currentGroup.Key.Guid == SystemParameterGroups.Remarks)
				{
					joinTargetTableAlias = mainQuery.JoinsMapping.LastReferenceJoinAlias;
				}
				else
				{
					SearchFieldResult searchFieldResult = context.SearchFieldResult;

					joinTargetTableAlias = searchFieldResult.Alias;

					if (isOptimizedByLink)
					{
						filterHierarchyByAlias = searchFieldResult.ParameterName;
					}
				}
			}
			else
			{
				joinTargetTableAlias = allParentsResult.MainGroupAlias;
			}

			string explicitParentsTable = allParentsResult.DistinctObjectsTable;

			string appropriateObjectIdFieldName = ((isSimpleHierarchy || context.FilterByHierarchyTable) ?
					SystemFields.RecordId :
					SystemFields.ObjectId).EnumToString();

			string filterByIdName = !isOptimizedByLink && (isSimpleHierarchy || context.FilterByHierarchyTable) ?
					"Ref_s_PK" :
					"Ref_s_ObjectID";

			string explicitParentsIdName = filterByIdName;
			bool isAppropriateObjectIdForHierarchyFilter = false;

			// Unlike the children filter, only the absence of a one-level request enables the
			// hierarchy-table match here.
			if (context.FilterByHierarchyTable && (false == specialLevelExists) &&
					String.IsNullOrEmpty(allParentsResult.MainGroupHierarchyAlias) == false)
			{
				isAppropriateObjectIdForHierarchyFilter = true;

				filterByIdName = "Hier_s_PK";
				joinTargetTableAlias = allParentsResult.MainGroupHierarchyAlias;
				explicitParentsIdName = "Ref_s_PK";
			}

			if (filterHierarchyByAlias == null)
			{
				filterHierarchyByAlias = Field(joinTargetTableAlias, appropriateObjectIdFieldName);
			}

			Join appropriateObjectsJoin = mainQuery.AddJoin(
					explicitParentsTable, explicitParentsTable, JoinType.LeftOuter, true);

			string appropriateObjectIdExpression = Field(explicitParentsTable, filterByIdName);
			string explicitObjectsItemIdExpression = Field(explicitParentsTable, explicitParentsIdName);

			if (isAppropriateObjectIdForHierarchyFilter)
			{
				TermBlock onAppropriateObjectIdForHierarchyFilterTermBlock = appropriateObjectsJoin.On.AddBlock(LogicalOperatorType.Or);
				onAppropriateObjectIdForHierarchyFilterTermBlock.AddTerm(appropriateObjectIdExpression,
						OperationType.Equal, EscapedValue.Create(filterHierarchyByAlias, filterHierarchyByAlias));

				onAppropriateObjectIdForHierarchyFilterTermBlock.AddTerm(
						appropriateObjectIdExpression, OperationType.Is, databaseValues.EscapedNullValueString);

				appropriateObjectsJoin.On.AddTerm(explicitObjectsItemIdExpression, OperationType.Equal,
						Field(allParentsResult.MainGroupAlias, SystemFields.RecordId));
			}
			else
			{
				appropriateObjectsJoin.On.AddTerm(appropriateObjectIdExpression, OperationType.Equal,
						filterHierarchyByAlias);
			}

			OperationType comparisonOperationType = isDenyOperation ? 
					OperationType.Is :
					OperationType.IsNot;

			levelFilteringTermBlock.AddTerm(explicitObjectsItemIdExpression,
					comparisonOperationType, databaseValues.NullValueString);

			return allParentsResult;
		}

		/// <summary>
		/// For inheritanceLevel ±1, restricts the query directly instead of walking the tree. Other
		/// levels build the tree CTE, its distinct form and the join of that table onto the query.
		/// </summary>
		protected void AddSimpleHierarchyTerms(SelectQueryBuilder query, ParameterGroup mainGroup, bool forceAddCte, int inheritanceLevel,
				bool sortByLevel = false, LoadTreeMode mode = LoadTreeMode.Default)
		{
			// Example: level 3 sets needTermId; level 0 or Int32.MinValue sets it only when
			// sortByLevel or forceAddCte is set.
			bool needTermId = (inheritanceLevel != 0 &&
					inheritanceLevel is not Int32.MinValue) || sortByLevel || forceAddCte;
			
			if (inheritanceLevel is not Int32.MinValue && Math.Abs(inheritanceLevel) == 1)
			{
				// Level 1 restricts through AddParentIdsOneOfTerm and records ObjectIds under
				// LevelObjectsQueryContext for later use by the query.
				if (inheritanceLevel > 0)
				{
					AddParentIdsOneOfTerm(query, mainGroup, Alias(mainGroup), HasFilterTerms(mainGroup));
					query.SetContextItem(QueryContextKeys.LevelObjectsQueryContext, ObjectIds);
				}
				else
				{
					// Level -1: a subselect yields the object ids of ObjectIds that pass the main
					// terms, and a row qualifies when its ParentId is among them.
					SelectQueryBuilder subSelectQuery = SelectQueryBuilder.Create(Database).WithNoLock();
					subSelectQuery.TableName = subSelectQuery.Table(mainGroup, _subAlias);
					subSelectQuery.WithOneOfTerm(_subAlias, SystemFields.ObjectId, ObjectIds)
						.AddField(SystemFields.ObjectId);

					AddMainTerms(mainGroup, _subAlias, subSelectQuery, subSelectQuery.Where, true);

					query
						.WithOneOfTermIf(inheritanceLevel == 0, Alias(mainGroup), SystemFields.ObjectId, subSelectQuery)
						.WithOneOfTermIf(inheritanceLevel < 0, Alias(mainGroup), SystemFields.ParentId, subSelectQuery);
				}
				
				// forceAddCte still builds the tree CTE and its distinct form for a direct level,
				// but no join onto the query is added.
				if (forceAddCte)
				{
					BuildTreeSimpleHierarchyQuery(query, mainGroup, needTermId, inheritanceLevel, mode);
					BuildDistinctTreeSimpleHierarchyQuery(query);
				}
			}
			else
			{
				// Builds the tree CTE, then its distinct form, then joins the distinct table onto
				// the query, in that order.
				BuildTreeSimpleHierarchyQuery(query, mainGroup, needTermId, inheritanceLevel, mode);
				BuildDistinctTreeSimpleHierarchyQuery(query);
				BuildTableDistinctTreeSimpleHierarchyJoin(query, mainGroup, inheritanceLevel, sortByLevel, mode);
			}
		}
		#endregion
	}
}
