/*
 * Builds and runs the SQL that loads source objects and finds where instances must be checked,
 * each method composing SelectQueryBuilder pieces for the next step. LoadSourceRootObjectsData and
 * LoadSourceObjectChildrenData both start from CreateCommonLoadQuery and then add has-children
 * data through AddHasChildrenJoinAndField (root level) or AddHasChildrenCaseField (child level).
 * They read rows by position, so each reader's ordinal sequence must follow the order fields were
 * added. BuildCheckAddObjectsInstancesQuery returns one unexecuted query that unions instance
 * roots (type 1) with hierarchy rows (type 2) for the given objects. CreateParentRootInstances
 * walks loaded source objects and builds parent instances from their children trees.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class InstancesGateway : Gateway
	{
		private SelectQueryBuilder BuildCheckAddObjectsInstancesQuery(IReadOnlyList<int> objectsIds)
		{
			// Picks the link column on the source group's side: MasterID when the link's master
			// group is the source group, otherwise SlaveID. The next line always takes the
			// opposite column, so together they orient the link from source object to linked
			// instance.
			LinkSystemFields linkObjectSystemField = LinkToObjectGroup.MasterGroupId == ((PrimaryKey) SourceGroup.Key).Id ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;
			LinkSystemFields linkedObjectSystemField = (LinkToObjectGroup.MasterGroupId != ((PrimaryKey) SourceGroup.Key).Id ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID);
			string tableName = Database.Naming.GetTableName("ChildrenInstances");
			string sourceObjectsTableName = Database.Naming.GetTableName("ChildrenInstancesSourceObjects");
			string instanceAlias = AliasBuilder.BuildForGroup(InstanceGroup);
			string linkAlias = AliasBuilder.BuildForGroup(LinkToObjectGroup);
			string cteSourceObjectIdAlias = "Ref_s_ObjectID";
			string hierarchyAlias = AliasBuilder.BuildForGroup(HierarchyGroup);
			string sourceAlias = AliasBuilder.BuildForGroup(SourceGroup);
			string cteCheckInResultOperationTypeAlias = "CheckInResultOperationType";

			// Selects instances whose parent is linked to one of the given objects; the next
			// statement joins the link's instance side to the instance's ParentID.
			SelectQueryBuilder instancesQuery = SelectQueryBuilder.Create(InstanceGroup, instanceAlias, Database)
				.AddField(instanceAlias, SystemFields.ObjectID)
				.WithOneOfTerm(linkAlias, linkObjectSystemField, objectsIds, LogicalOperatorType.And);
			_ = instancesQuery.AddJoin(LinkToObjectGroup, linkAlias, JoinType.Inner).On
				.AddTerm(linkAlias, linkedObjectSystemField, OperationType.Equal, instanceAlias, SystemFields.ParentID);

			// Collects, without duplicates, the source-side ids of links whose other end appears
			// in the ChildrenInstances set, so it relies on that recursive set being defined
			// first.
			SelectQueryBuilder sourceObjectsQuery = SelectQueryBuilder.Create(LinkToObjectGroup, linkAlias, Database)
				.Distinct()
				.AddField(linkAlias, linkObjectSystemField);
			_ = sourceObjectsQuery.AddJoin(tableName, tableName, JoinType.Inner, true).On
				.AddTerm(tableName, cteSourceObjectIdAlias, OperationType.Equal, linkAlias, linkedObjectSystemField);

			// Type-1 rows: top-level instances (ParentID 0) linked to an object listed in
			// ChildrenInstancesSourceObjects. The conditional null column mirrors the
			// StructureTypeID column of the type-2 branch, so both union branches have the same
			// column count whenever the source group supports structure types.
			SelectQueryBuilder resultQuery = SelectQueryBuilder.Create(InstanceGroup, instanceAlias, Database)
				.AddValueField((object) 1, cteCheckInResultOperationTypeAlias, false)
				.AddField(instanceAlias, SystemFields.ObjectID)
				.AddValueFieldIf(SourceGroup.SupportsStructureTypes, (object) Database.ValuesManager.NullValueString, string.Empty, false)
				.WithTerm(instanceAlias, SystemFields.ParentID, OperationType.Equal, (object) 0, LogicalOperatorType.And);

			SelectQueryBuilder sourceObjectIdsQuery = SelectQueryBuilder.Create(sourceObjectsTableName, Database).AddField(cteSourceObjectIdAlias);
			Join linkJoin = resultQuery.AddJoin(LinkToObjectGroup, linkAlias, JoinType.Inner);
			_ = linkJoin.On.AddOneOfTerm(linkAlias, linkObjectSystemField, (Query) sourceObjectIdsQuery);
			_ = linkJoin.On.AddTerm(linkAlias, linkedObjectSystemField, OperationType.Equal, instanceAlias, SystemFields.ObjectID);

			// Registers the two recursive sets in this order because the second one's query joins
			// the first; each exposes the single column Ref_s_ObjectID.
			resultQuery.CreateRecursiveQuery(tableName).AddField(cteSourceObjectIdAlias).RecursiveUnion.AddSelectQuery((Query) instancesQuery, true);
			resultQuery.CreateRecursiveQuery(sourceObjectsTableName).AddField(cteSourceObjectIdAlias).RecursiveUnion.AddSelectQuery((Query) sourceObjectsQuery, true);
			Union union = resultQuery.AddUnion(true);
			resultQuery.All = true;

			// Correlated probe on the outer hierarchy row: finds its parent source object when
			// that parent is not an actual version (VersionActualStatus other than 1) or requires
			// access approval (NeedAccessAllow not 0).
			SelectQueryBuilder parentSourceQuery = SelectQueryBuilder.Create(SourceGroup, sourceAlias, Database)
				.AddValueField((object) 1, string.Empty, true)
				.WithTerm(hierarchyAlias, SystemFields.ParentID, OperationType.Equal, sourceAlias, SystemFields.ObjectID, LogicalOperatorType.And);
			TermBlock termBlock = ((QueryBuilder) parentSourceQuery).Where.AddBlock(LogicalOperatorType.Or);
			_ = termBlock.AddTerm(sourceAlias, SystemFields.VersionActualStatus, OperationType.NotEqual, (object) 1);
			_ = termBlock.AddTerm(sourceAlias, SystemFields.NeedAccessAllow, OperationType.NotEqual, (object) 0);

			// Type-2 rows: hierarchy entries of the given objects, kept only when no parent found
			// by the probe above exists.
			SelectQueryBuilder hierarchyQuery = SelectQueryBuilder.Create(HierarchyGroup, hierarchyAlias, Database)
				.AddValueField((object) 2, cteCheckInResultOperationTypeAlias, false)
				.AddField(hierarchyAlias, SystemFields.ObjectID)
				.AddFieldIf(SourceGroup.SupportsStructureTypes, hierarchyAlias, SystemFields.StructureTypeID)
				.WithOneOfTerm(hierarchyAlias, SystemFields.ObjectID, objectsIds, LogicalOperatorType.And);
			_ = ((QueryBuilder) hierarchyQuery).Where.AddOneOfNotExistsTerm((Query) parentSourceQuery);
			union.AddSelectQuery((Query) hierarchyQuery, true);
			return resultQuery;
		}

		/// <summary>
		/// A source object is processed only when it has no linked instance data (null or empty)
		/// and either has children or is a standalone product; all other objects add nothing, and
		/// empty input gives an empty collection.
		/// </summary>
		private ReferenceDataObjectCollection CreateParentRootInstances(IEnumerable<SourceObjectData> sourceObjects, ImportContext importContext = null)
		{
			ReferenceDataObjectCollection referenceDataObjectCollection = new ReferenceDataObjectCollection();
			foreach (SourceObjectData sourceObject in sourceObjects)
			{
				if (!(sourceObject.LinkedInstancesDatas?.Count > 0) && (sourceObject.HasChildren || sourceObject.IsStandaloneProduct))
				{
					// The list is replaced before reading, so a second call rebuilds the children
					// tree instead of appending to an earlier one.
					sourceObject.ChildrenData = new List<SourceObjectData>();
					ReadSourceObjectChildrenTree(sourceObject, importContext);
					referenceDataObjectCollection.AddRange(CreateInstancesParentObjects(sourceObject));
				}
			}
			return referenceDataObjectCollection;
		}

		/// <summary>
		/// Returns top-level source objects. When a hierarchy table exists, only objects with at
		/// least one child (of the structure type, when given) are returned.
		/// </summary>
		private List<SourceObjectData> LoadSourceRootObjectsData(int structureTypeId = 0, bool hierarchyTableExists = true, bool structureTypeColumnExists = true)
		{
			bool hierarchySupportsProductStructure = HierarchyGroup.SupportsStructureTypes && structureTypeColumnExists;
			bool supportsDesktop = SourceGroup.SupportsDesktop;
			// Version terms are skipped when the group supports a desktop, because the desktop
			// branch below applies its own NeedAccessAllow and VersionActualStatus rules.
			SelectQueryBuilder selectQueryBuilder = CreateCommonLoadQuery(new LoadSourceObjectDataContext
			{
				LoadHasChildren = true
			}, !supportsDesktop);
			if (hierarchyTableExists)
			{
				// The structure type filters children only when the hierarchy both supports
				// structure types and has the column; otherwise 0 turns that filter off.
				AddHasChildrenJoinAndField(selectQueryBuilder, hierarchySupportsProductStructure ? structureTypeId : 0);
				// The left-joined grouped subquery is null for objects with no child rows, so this
				// term keeps only objects that have children.
				_ = selectQueryBuilder.WithTerm(_hasChildrenQueryAlias, _hasChildrenAlias, OperationType.IsNot, (object) ((DatabaseEntityNameCreator) selectQueryBuilder).Database.ValuesManager.NullValueString);
			}
			if (supportsDesktop)
			{
				// Desktop root rule, either of two cases: the object has NeedAccessAllow 1 and no
				// parent outside the actual, approval-free versions; or it is an actual version
				// with NeedAccessAllow 0 and has no parent at all.
				TermBlock desktopBlock = ((QueryBuilder) selectQueryBuilder).Where.AddBlock(LogicalOperatorType.Or);
				TermBlock accessAllowedBlock = desktopBlock.AddBlock(LogicalOperatorType.And);
				_ = accessAllowedBlock.AddTerm(_mainTableAlias, SystemFields.NeedAccessAllow, OperationType.Equal, (object) 1);
				string sourceAlias = AliasBuilder.BuildForGroup(SourceGroup);
				string hierarchyAlias = AliasBuilder.BuildForGroup(HierarchyGroup);
				SelectQueryBuilder parentsQuery = CreateDesktopSourceObjectsBaseSubQuery(hierarchyAlias);
				if (parentsQuery != null)
				{
					_ = parentsQuery.AddJoin(SourceGroup, sourceAlias, JoinType.Inner).On.AddTerm(hierarchyAlias, SystemFields.ParentID, OperationType.Equal, sourceAlias, SystemFields.ObjectID);
					// Negated block: a parent counts against the object unless it has
					// NeedAccessAllow 0 and VersionActualStatus 1.
					TermBlock parentStateBlock = ((QueryBuilder) parentsQuery).Where.AddBlock(LogicalOperatorType.And);
					parentStateBlock.Not = true;
					_ = parentStateBlock.AddTerm(sourceAlias, SystemFields.NeedAccessAllow, OperationType.Equal, (object) 0);
					_ = parentStateBlock.AddTerm(sourceAlias, SystemFields.VersionActualStatus, OperationType.Equal, (object) 1);
					_ = accessAllowedBlock.AddOneOfNotExistsTerm((Query) parentsQuery);
				}
				TermBlock actualVersionBlock = desktopBlock.AddBlock(LogicalOperatorType.And);
				_ = actualVersionBlock.AddTerm(_mainTableAlias, SystemFields.NeedAccessAllow, OperationType.Equal, (object) 0);
				_ = actualVersionBlock.AddTerm(_mainTableAlias, SystemFields.VersionActualStatus, OperationType.Equal, (object) 1);
				SelectQueryBuilder rootQuery = CreateDesktopSourceObjectsBaseSubQuery(null);
				if (rootQuery != null)
				{
					_ = actualVersionBlock.AddOneOfNotExistsTerm((Query) rootQuery);
				}
			}
			else if (hierarchyTableExists)
			{
				// Without desktop support, a root is any object with no non-zero parent in the
				// hierarchy.
				SelectQueryBuilder rootQuery = CreateDesktopSourceObjectsBaseSubQuery(null);
				if (rootQuery != null)
				{
					_ = ((QueryBuilder) selectQueryBuilder).Where.AddOneOfNotExistsTerm((Query) rootQuery);
				}
			}
			using (Database.CreateSession(null, true))
			{
				using (DbDataReader dbDataReader = ((Query) selectQueryBuilder).ExecuteReader())
				{
					List<SourceObjectData> list = new List<SourceObjectData>();
					while (dbDataReader.Read())
					{
						// Ordinals follow the order fields were added: id, name, then the
						// has-children case field. The && keeps the third read, and its increment,
						// from happening when no hierarchy table was joined.
						int ordinal = 0;
						SourceObjectData sourceObjectData = new SourceObjectData
						{
							ObjectID = dbDataReader.GetInt32(ordinal++),
							Name = dbDataReader.GetString(ordinal++),
							HasChildren = (hierarchyTableExists && dbDataReader.GetInt32NullableAsZero(ordinal++) > 0),
							StructureTypeId = (HierarchyGroup.SupportsStructureTypes ? structureTypeId : 0)
						};
						list.Add(sourceObjectData);
					}
					return list;
				}
			}
		}

		/// <summary>
		/// Loads the direct children of parentId, one row per distinct combination of child,
		/// hierarchy link and, when loaded, structure type. A child linked twice under the same
		/// parent therefore appears once for each link.
		/// </summary>
		private List<SourceObjectData> LoadSourceObjectChildrenData(int parentId, LoadSourceObjectDataContext loadContext, int structureTypeId = 0)
		{
			if (loadContext == null)
			{
				throw new ArgumentNullException("loadContext");
			}
			bool loadStructureTypes = loadContext.StructureTypesColumnExists && HierarchyGroup.SupportsStructureTypes;
			SelectQueryBuilder selectQueryBuilder = CreateCommonLoadQuery(loadContext);
			// Inner join on the hierarchy rows under parentId restricts the result to that
			// parent's children and exposes each link's id and structure type.
			Join parentHierarchyJoin = selectQueryBuilder.AddJoin(HierarchyGroup, _parentHierarchyTableAlias, JoinType.Inner);
			_ = parentHierarchyJoin.On.AddTerm(_parentHierarchyTableAlias, SystemFields.ParentID, OperationType.Equal, (object) parentId);
			_ = parentHierarchyJoin.On.AddTerm(_parentHierarchyTableAlias, SystemFields.ObjectID, OperationType.Equal, _mainTableAlias, SystemFields.ObjectID);
			TermBlock termBlock = AddHasChildrenCaseField(selectQueryBuilder);
			if (loadStructureTypes)
			{
				// Narrows the EXISTS inside the has-children case so that only grandchildren with
				// the same structure type as this link count. Example: a child linked with type 3
				// whose own children are all type 5 reports HasChildren false.
				_ = termBlock.AddTerm(_parentHierarchyTableAlias, SystemFields.StructureTypeID, OperationType.Equal, _hasChildrenQueryAlias, SystemFields.StructureTypeID);
			}
			_ = selectQueryBuilder.AddField(_parentHierarchyTableAlias, SystemFields.HierarchyLinkID, _hierarchyLinkIdAlias)
				.AddFieldIf(loadStructureTypes, _parentHierarchyTableAlias, SystemFields.StructureTypeID, _structureTypeIdAlias)
				.AddFieldIf(loadContext.LoadIsStandaloneField, _mainTableAlias, SystemFields.OnlyProduct, "IsStandaloneProduct");
			// A structure type of 0 or less loads children of every type. Only hierarchy links
			// with VersionState 0 are used.
			_ = selectQueryBuilder.WithTermIf(loadStructureTypes && structureTypeId > 0, _parentHierarchyTableAlias, SystemFields.StructureTypeID, OperationType.Equal, (object) structureTypeId)
				.WithTerm(_parentHierarchyTableAlias, SystemFields.VersionState, OperationType.Equal, (object) 0, LogicalOperatorType.And);
			// Wraps the load query as a derived table so DISTINCT applies to the selected aliases.
			// On SQL Server the name is cast to a string first, so it is compared as a string.
			SelectQueryBuilder resultQuery = SelectQueryBuilder.Create(selectQueryBuilder, _resultTableAlias, Database, false).Distinct().AddField(_objectIdAlias);
			if (Database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				_ = resultQuery.AddValueField((object) Database.SystemFunctions.CastToString(((DatabaseEntityNameCreator) resultQuery).Field(_objectNameAlias)), null, false);
			}
			else
			{
				_ = resultQuery.AddField(_objectNameAlias);
			}
			_ = resultQuery.AddField(_hasChildrenAlias).AddField(_hierarchyLinkIdAlias).AddFieldIf(loadStructureTypes, _structureTypeIdAlias).AddFieldIf(loadContext.LoadIsStandaloneField, "IsStandaloneProduct");
			using (Database.CreateSession(null, true))
			{
				using (DbDataReader dbDataReader = ((Query) resultQuery).ExecuteReader())
				{
					List<SourceObjectData> list = new List<SourceObjectData>();
					while (dbDataReader.Read())
					{
						int ordinal = 0;
						SourceObjectData sourceObjectData = new SourceObjectData
						{
							ObjectID = dbDataReader.GetInt32(ordinal++),
							Name = dbDataReader.GetString(ordinal++),
							HasChildren = (dbDataReader.GetInt32NullableAsZero(ordinal++) > 0),
							HierarchyLinkID = dbDataReader.GetInt32NullableAsZero(ordinal++)
						};
						// Structure type is read from the row only when it was selected.
						// Otherwise, in groups that support structure types, the argument is
						// copied, so ordinals stay aligned with the conditional fields above.
						if (loadStructureTypes)
						{
							sourceObjectData.StructureTypeId = dbDataReader.GetInt32(ordinal++);
						}
						else if (HierarchyGroup.SupportsStructureTypes)
						{
							sourceObjectData.StructureTypeId = structureTypeId;
						}
						// Short-circuit means the standalone column is read only when it was
						// selected; otherwise the flag is false.
						sourceObjectData.IsStandaloneProduct = (loadContext.LoadIsStandaloneField && dbDataReader.GetInt32NullableAsZero(ordinal++) > 0);
						list.Add(sourceObjectData);
					}
					return list;
				}
			}
		}

		private SelectQueryBuilder CreateCommonLoadQuery(LoadSourceObjectDataContext loadContext, bool addVersionTerms = true)
		{
			// Allowed Status values: 0 always, 1 when error-state objects are requested, 4 when
			// importing or when the group supports revisions. Example: error-state loading without
			// import or revisions gives {0, 1}. The capacity covers the largest case.
			List<int> list = new List<int>(3)
			{
				0
			};
			if (loadContext.LoadErrorStateObjects)
			{
				list.Add(1);
			}
			if (loadContext.ImportContext != null || SourceGroup.SupportsRevisions)
			{
				list.Add(4);
			}
			SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(SourceGroup, _mainTableAlias, Database).AddField(_mainTableAlias, SystemFields.ObjectID, _objectIdAlias).WithOneOfTerm(_mainTableAlias, SystemFields.Status, list).WithTerm(_mainTableAlias, SystemFields.VersionState, OperationType.Equal, (object) 0);
			if (loadContext.LoadMainParameter)
			{
				// The object's display name comes from the group's default parameter. A group
				// without one fails here instead of producing a query with no name column.
				ParameterInfo parameterInfo = SourceGroup.Parameters.Find(SourceGroup.DefaultParameterId);
				if (parameterInfo == null)
				{
					throw new ArgumentNullException("DefaultParameterId");
				}
				_ = selectQueryBuilder.AddField(_mainTableAlias, parameterInfo.FieldName, _objectNameAlias);
			}
			if (addVersionTerms)
			{
				// Keeps objects with NeedAccessAllow 1 regardless of version, and otherwise only
				// actual versions (NeedAccessAllow 0 and VersionActualStatus 1).
				TermBlock termBlock = ((QueryBuilder) selectQueryBuilder).Where.AddBlock(LogicalOperatorType.Or);
				_ = termBlock.AddTerm(_mainTableAlias, SystemFields.NeedAccessAllow, OperationType.Equal, (object) 1);
				TermBlock actualVersionBlock = termBlock.AddBlock(LogicalOperatorType.And);
				_ = actualVersionBlock.AddTerm(_mainTableAlias, SystemFields.NeedAccessAllow, OperationType.Equal, (object) 0);
				_ = actualVersionBlock.AddTerm(_mainTableAlias, SystemFields.VersionActualStatus, OperationType.Equal, (object) 1);
			}
			return selectQueryBuilder;
		}

		/// <summary>
		/// Adds an integer has-children column driven by a correlated EXISTS over the hierarchy (a
		/// child row whose ParentID is the main object). Returns that subquery's WHERE so the
		/// caller can narrow which children count.
		/// </summary>
		private TermBlock AddHasChildrenCaseField(SelectQueryBuilder commonQuery)
		{
			SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(HierarchyGroup, _hasChildrenQueryAlias, Database)
				.AddValueField((object) 1, string.Empty, true)
				.WithTerm(_mainTableAlias, SystemFields.ObjectID, OperationType.Equal, _hasChildrenQueryAlias, SystemFields.ParentID, LogicalOperatorType.And);
			BoolCaseField boolCaseField = CaseFieldBuilder.BuildBoolCaseTemplate(commonQuery, _hasChildrenAlias, BoolCaseFieldUsedType.Int);
			_ = boolCaseField.Terms.AddOneOfExistsTerm((Query) selectQueryBuilder);
			_ = commonQuery.AddCaseField(boolCaseField);
			return ((QueryBuilder) selectQueryBuilder).Where;
		}

		/// <summary>
		/// Adds a has-children column via a left join instead of a per-row EXISTS.
		/// </summary>
		private void AddHasChildrenJoinAndField(SelectQueryBuilder commonQuery, int structureTypeId = 0)
		{
			// Grouping by ParentID yields one row per parent (ParentID, 1), so the left join
			// cannot multiply the main rows. Example: object 10 with three children joins a single
			// row, while object 11 with none joins null.
			SelectQueryBuilder queryToJoin = SelectQueryBuilder.Create(HierarchyGroup, _hasChildrenQueryAlias, Database).AddField(_hasChildrenQueryAlias, SystemFields.ParentID).AddValueField((object) 1, _hasChildrenAlias, true).AddGroup(Field(_hasChildrenQueryAlias, SystemFields.ParentID)).WithTermIf(structureTypeId > 0, (object) Field(_hasChildrenQueryAlias, SystemFields.StructureTypeID), OperationType.Equal, (object) structureTypeId);
			_ = commonQuery.AddJoinQuery((Query) queryToJoin, _hasChildrenQueryAlias, JoinType.LeftOuter).On.AddTerm(commonQuery.SelectAlias, SystemFields.ObjectID, OperationType.Equal, _hasChildrenQueryAlias, SystemFields.ParentID);
			BoolCaseField boolCaseField = CaseFieldBuilder.BuildBoolCaseTemplate(commonQuery, _hasChildrenAlias, BoolCaseFieldUsedType.Int);
			// The case becomes true exactly when the left join found a grouped row, that is, when
			// the joined has-children value is not null.
			_ = boolCaseField.Terms.AddTerm(_hasChildrenQueryAlias, _hasChildrenAlias, OperationType.IsNot, (object) Database.ValuesManager.NullValueString);
			_ = commonQuery.AddCaseField(boolCaseField);
		}

		/// <summary>
		/// Hierarchy rows that put the main query's object under a parent, for NOT EXISTS terms: an
		/// object found here is not a root. The alias defaults to the hierarchy group's own; null
		/// when the source group has no hierarchy group.
		/// </summary>
		private SelectQueryBuilder CreateDesktopSourceObjectsBaseSubQuery(string hierarchyAlias)
		{
			if (HierarchyGroup == null)
				return null;

			hierarchyAlias ??= AliasBuilder.BuildForGroup(HierarchyGroup);

			// ParentID 0 marks a top-level entry, so only a non-zero parent makes the object count
			// as nested.
			return SelectQueryBuilder.Create(HierarchyGroup, hierarchyAlias, Database)
				.AddValueField(1)
				.WithTerm(hierarchyAlias, SystemFields.ObjectID, OperationType.Equal, _mainTableAlias, SystemFields.ObjectID)
				.WithTerm(hierarchyAlias, SystemFields.ParentID, OperationType.NotEqual, 0);
		}
	}
}
