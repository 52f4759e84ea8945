/*
 * Loads records for objects of the source group by id, optionally attaches the instance objects
 * linked to each one, and builds a recursive query over the hierarchy below a given object.
 * LoadSourceObjectsData runs one select whose optional columns depend on flags in the load
 * context. When linked instances are wanted, it calls GetLinkedInstances or
 * GetLinkedInstancesWithStructureTypes, depending on whether the source group supports structure
 * types, and merges the returned dictionary, keyed by source object id, into the records.
 * CreateReadTreeQuery builds a recursive CTE whose anchor and recursive step are both filled by
 * FillCommonReadTreeQuery, so they yield identical columns. Every reader here reads columns by
 * position, so the order in which fields are added to a query must match the order of the reads.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Шлюз загрузки данных об исходных объектах
	/// </summary>
	public partial class InstancesGateway : Gateway
	{
		#region Загрузка исходных объектов

		/// <summary>
		/// Загрузить данных об исходных объектах
		/// </summary>
		private List<SourceObjectData> LoadSourceObjectsData(IEnumerable<int> objectsIds, LoadSourceObjectDataContext loadContext, int structureTypeId = 0)
		{
			//загружаем данные по исходным объектам
			var sourceObjectsData = new List<SourceObjectData>();

			// Null or empty ids return an empty list without opening a session.
			if (objectsIds.IsNullOrEmpty())
				return sourceObjectsData;

			const string isAddedName = "IsAdded";

			// The reads below expect this query to yield the object id first and, when
			// LoadMainParameter is set, the name next.
			var query = CreateCommonLoadQuery(loadContext);

			// The has-children column is added before the IsAdded and standalone columns because
			// the reader reads them in that order.
			if (loadContext.LoadHasChildren)
			{
				AddHasChildrenJoinAndField(query, structureTypeId);
			}

			query.WithOneOfTerm(_mainTableAlias, SystemFields.ObjectId, objectsIds);

			if (loadContext.LoadIsAddedState)
			{
				// The case column is given the name IsAdded and integer output, and the two terms
				// below form its condition; a positive value read back sets IsAdded.
				var caseField = CaseFieldBuilder.BuildBoolCaseTemplate(query, isAddedName, BoolCaseFieldUsedType.Int, "termCase_");

				caseField.Terms.AddTerm(_mainTableAlias, SystemFields.OwnObject, OperationType.Equal, 0);
				caseField.Terms.AddTerm(_mainTableAlias, SystemFields.Added, OperationType.Equal, 1);

				query.AddCaseField(caseField);
			}
			// The standalone column is added last, matching its last place among the reads.
			query.AddFieldIf(loadContext.LoadIsStandaloneField, _mainTableAlias, SystemFields.StandaloneProduct);

			using (Database.CreateSession())
			{
				using (DbDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						// The index advances only for columns that are present, because each
						// flagged read sits behind a short-circuit && and initializers run in
						// textual order. For example, with LoadMainParameter false and
						// LoadHasChildren true, HasChildren is read from column 1.
						int i = 0;

						var data = new SourceObjectData
						{
							ObjectID = reader.GetInt32(i++),
							Name = loadContext.LoadMainParameter ? reader.GetString(i++) : null,
							HasChildren = loadContext.LoadHasChildren && reader.GetInt32NullableAsZero(i++) > 0,
							HierarchyLinkID = 0,
							LinkedInstancesDatas = new List<LinkedInstanceObjectData>(),
							ChildrenData = new List<SourceObjectData>(),
							IsAdded = loadContext.LoadIsAddedState && reader.GetInt32NullableAsZero(i++) > 0,
							IsStandaloneProduct = loadContext.LoadIsStandaloneField && reader.GetInt32NullableAsZero(i++) > 0,
							StructureTypeId = structureTypeId
						};
						sourceObjectsData.Add(data);
					}
				}
			}

			// Linked instances are fetched only on request, and only when at least one object row
			// was read.
			if (!loadContext.LoadLinkedInstances || sourceObjectsData.IsNullOrEmpty())
				return sourceObjectsData;

			// A missing context is replaced with a default one, since GetLinkedInstances throws on
			// a null context.
			var linkedInstancesContext = loadContext.LoadLinkedInstancesContext ?? new LoadLinkedInstancesContext();

			Dictionary<int, List<LinkedInstanceObjectData>> linkedInstances;
			// Groups with structure types use the loader that reads each instance's type from its
			// row; the other loader takes the type from the context.
			if (!SourceGroup.SupportsStructureTypes)
			{
				var sourceObjectsIds = new List<int>();
				sourceObjectsIds.AddRange(sourceObjectsData.Select(x => x.ObjectID));
				linkedInstances = GetLinkedInstances(sourceObjectsIds, linkedInstancesContext);
			}
			else
			{
				var sourceObjectsIds = new List<int>();
				sourceObjectsIds.AddRange(sourceObjectsData.Select(x => x.ObjectID));
				linkedInstances = GetLinkedInstancesWithStructureTypes(sourceObjectsIds, linkedInstancesContext);
			}
			foreach (var kvp in linkedInstances)
			{
				// Keys with no matching record are skipped by the null-conditional call. Find is a
				// linear search, so the merge costs records times keys.
				sourceObjectsData.Find(x => x.ObjectID == kvp.Key)?.LinkedInstancesDatas.AddRange(kvp.Value);
			}

			return sourceObjectsData;
		}

		/// <summary>
		/// Returns, per source object id, the instances linked to it through the link group. Throws
		/// ArgumentException on a null context and returns an empty dictionary for null or empty
		/// ids.
		/// </summary>
		private Dictionary<int, List<LinkedInstanceObjectData>> GetLinkedInstances(IReadOnlyList<int> sourceObjectsIds, LoadLinkedInstancesContext loadContext,
			bool ignoreDeleted = true)
		{
			if (loadContext == null)
				throw new ArgumentException("loadContext");

			var linkedInstances = new Dictionary<int, List<LinkedInstanceObjectData>>();

			if (sourceObjectsIds.IsNullOrEmpty())
				return linkedInstances;

			// An instance join is needed only to filter by structure type or to read the parent
			// id.
			var anyAdditionalParameters = loadContext.StructureTypeId > 0 || loadContext.LoadParentId;

			const string queryName = "LinkToManyQuery";

			var linkedObjectsQuery = DataObjectReader.CreateLinkToManyQuery(
				Database,
				EncryptionSupported,
				ClientViewId,
				SourceGroup,
				LinkToObjectGroup,
				new ParameterGroupCollection
				{
					LinkToObjectGroup,
					InstanceGroup
				},
				sourceObjectsIds,
				queryName,
				ignoreDeleted);

			if (linkedObjectsQuery == null)
				throw new InvalidOperationException("linkedObjectsQuery");

			if (anyAdditionalParameters)
			{
				// The instance row is matched against the link column that is chosen by whether
				// the source group is the link's master.
				string alias = AliasBuilder.BuildForGroup(InstanceGroup);
				Join instanceJoin = linkedObjectsQuery.AddJoin(InstanceGroup, alias, JoinType.LeftOuter);
				instanceJoin.On.AddTerm(alias, SystemFields.ObjectId, OperationType.Equal, queryName,
					LinkToObjectGroup.MasterGroupId == SourceGroup.Key.Id ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID);

				// The type filter sits in the ON clause of a left outer join, so links to
				// instances of other types are kept, with a null parent id read back as 0, rather
				// than dropped.
				if (loadContext.StructureTypeId > 0)
					instanceJoin.On.AddTerm(alias, SystemFields.InstanceType, OperationType.Equal, loadContext.StructureTypeId);

				linkedObjectsQuery.AddFieldIf(loadContext.LoadParentId, alias, SystemFields.ParentID);
			}

			// This flag decides which of the two leading columns is the instance id and which is
			// the source id, both when building each entry and when choosing its dictionary key.
			var findLinkedInGroupSource = LinkToObjectGroup.MasterGroupId == SourceGroup.Key.Id;

			if (loadContext.LoadInstanceLinkedHierarchy)
			{
				//если instances-hierarchy, то прямое From содержит идентификатор связи для объекта из hierarchy. Если hierarchy-instances, то To.
				//Сейчас hierarchy-hierarchy не предусмотрено, поэтому проверяем, являлась ли группа объектов связи instances, тогда она имеет тип LinkType.To, hierarchy - From
				var findLinkInGroupInstances = LinkToHierarchyGroup.MasterGroupId == InstanceGroup.Key.Id;

				// The hierarchy link id field is added after the optional parent id field, so it
				// is read last.
				AddHierarchyLinkIdTermsToGetInstancesDataQuery(findLinkInGroupInstances, queryName, linkedObjectsQuery, findLinkedInGroupSource);

				linkedObjectsQuery.AddField(_linkInstancesToHierarchyAlias,
					findLinkInGroupInstances ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID);
			}

			using (var session = Database.CreateSession())
			{
				using (var reader = linkedObjectsQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						int i = 0;
						// The first two columns come from the link-to-many query, and their
						// meaning swaps with findLinkedInGroupSource.
						int linkedID = reader.GetInt32(i++);

						int sourceObjectId = reader.GetInt32(i++);

						int parentId = loadContext.LoadParentId ? reader.GetInt32NullableAsZero(i++) : 0;
						// The structure type comes from the context, so it is 0 for every entry
						// when no type filter was given.
						var linkedInstanceObjectData = new LinkedInstanceObjectData(findLinkedInGroupSource ? linkedID : sourceObjectId,
							loadContext.StructureTypeId, 0, parentId);

						if (loadContext.LoadInstanceLinkedHierarchy)
						{
							linkedInstanceObjectData.HierarchyLinkId = reader.GetInt32NullableAsZero(i++);
						}

						// GetOrAdd groups rows per source object; repeated link rows become
						// separate entries.
						linkedInstances.GetOrAdd(findLinkedInGroupSource ? sourceObjectId : linkedID, () => new List<LinkedInstanceObjectData>()).Add(linkedInstanceObjectData);
					}
				}
			}

			return linkedInstances;
		}

		/// <summary>
		/// Like GetLinkedInstances, but takes each instance's type from its row. A null context
		/// means every flag is false and no type filter is applied.
		/// </summary>
		private Dictionary<int, List<LinkedInstanceObjectData>> GetLinkedInstancesWithStructureTypes(IReadOnlyList<int> sourceObjectsIds, LoadLinkedInstancesContext loadContext = null)
		{
			bool loadHierarchyLink = loadContext?.LoadInstanceLinkedHierarchy ?? false;
			bool loadInstancesGroupGuid = loadContext?.LoadInstancesGroupGuid ?? false;
			bool loadParentId = loadContext?.LoadParentId ?? false;
			int structureTypeId = loadContext?.StructureTypeId ?? 0;
			
			var linkedInstances = new Dictionary<int, List<LinkedInstanceObjectData>>();

			string instanceAlias = AliasBuilder.BuildForGroup(InstanceGroup);
			const string queryName = "LinkInstancesToObjects";

			// Null or empty ids return an empty dictionary before any query is built.
			if (sourceObjectsIds.IsNullOrEmpty())
				return linkedInstances;

			var linkedObjectsQuery = DataObjectReader.CreateLinkToManyQuery(
				Database,
				EncryptionSupported,
				ClientViewId,
				SourceGroup,
				LinkToObjectGroup,
				new ParameterGroupCollection {LinkToObjectGroup, InstanceGroup },
				sourceObjectsIds,
				queryName,
				ignoreDeleted: true);

			if (linkedObjectsQuery == null)
				throw new InvalidOperationException("linkedObjectsQuery");

			// The join is always added here, because the instance type column is read on every
			// row.
			Join instanceJoin = linkedObjectsQuery.AddJoin(InstanceGroup, instanceAlias, JoinType.LeftOuter);
			var findLinkedInGroupSource = LinkToObjectGroup.MasterGroupId == SourceGroup.Key.Id;

			instanceJoin.On.AddTerm(queryName, findLinkedInGroupSource ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID, OperationType.Equal,
				instanceAlias, SystemFields.ObjectId);
			// The instance type is always the third column, ahead of every optional column.
			linkedObjectsQuery.AddField(instanceAlias, SystemFields.InstanceType);
			
			if (loadHierarchyLink)
			{
				//если instances-hierarchy, то прямое From содержит идентификатор связи для объекта из hierarchy. Если hierarchy-instances, то To.
				//Сейчас hierarchy-hierarchy не предусмотрено, поэтому проверяем, являлась ли группа объектов связи instances, тогда она имеет тип LinkType.To, hierarchy - From
				var findLinkInGroupInstances = LinkToHierarchyGroup.MasterGroupId == InstanceGroup.Key.Id;

				AddHierarchyLinkIdTermsToGetInstancesDataQuery(findLinkInGroupInstances, queryName, linkedObjectsQuery, findLinkedInGroupSource);

				linkedObjectsQuery.AddField(_linkInstancesToHierarchyAlias,
					findLinkInGroupInstances ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID);
			}

			linkedObjectsQuery.AddFieldIf(loadInstancesGroupGuid, instanceAlias, SystemFields.InstanceGuid);
			
			// Unlike the ON-clause filter in GetLinkedInstances, this WHERE term removes rows
			// whose instance is of another type or has no matching instance row.
			linkedObjectsQuery.WithTermIf(structureTypeId > 0, instanceAlias, SystemFields.InstanceType, OperationType.Equal, structureTypeId);
			
			linkedObjectsQuery.AddFieldIf(loadParentId, instanceAlias, SystemFields.ParentID);
			
			using (var session = Database.CreateSession())
			{
				using (var reader = linkedObjectsQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						int i = 0;
						int linkedID = reader.GetInt32(i++);

						int sourceObjectId = reader.GetInt32(i++);

						int instanceType = reader.GetInt32(i++);

						// The parent id starts at 0 and is overwritten only when LoadParentId is
						// set.
						var linkedInstanceObjectData = new LinkedInstanceObjectData(findLinkedInGroupSource ? linkedID : sourceObjectId, instanceType, 0, 0);

						if (loadHierarchyLink)
							linkedInstanceObjectData.HierarchyLinkId = reader.GetInt32NullableAsZero(i++);

						if (loadInstancesGroupGuid)
							linkedInstanceObjectData.InstanceGroupGuid = reader.GetGuidNullableAsEmpty(i++);

						// The hierarchy link and guid fields are added before the parent id field
						// in the query, so they are read first.
						if (loadParentId)
							linkedInstanceObjectData.ParentID = reader.GetInt32NullableAsZero(i++);

						linkedInstances.GetOrAdd(findLinkedInGroupSource ? sourceObjectId : linkedID, () => new List<LinkedInstanceObjectData>()).Add(linkedInstanceObjectData);
					}
				}
			}

			return linkedInstances;
		}

		/// <summary>
		/// Builds a distinct select over a recursive CTE holding every descendant of sourceObject
		/// in the hierarchy. Throws ArgumentNullException when the group's default parameter is not
		/// found.
		/// </summary>
		private SelectQueryBuilder CreateReadTreeQuery(SourceObjectData sourceObject, ImportContext importContext)
		{
			string cteName = Table("RecursiveCTE");
			string defaultParameterTableName =
				SourceGroup.Parameters.Find(SourceGroup.DefaultParameterId)?.FieldName ??
				throw new ArgumentNullException("defaultParameterName");

			var recursiveSelect = SelectQueryBuilder
				.Create(cteName, _resultTableAlias, Database)
				.Distinct(true)
				.AddField(_objectIdAlias)
				.AddField(_objectNameAlias)
				.AddField(_hierarchyLinkIdAlias)
				.AddField(_parentIdAlias)
				.AddFieldIf(SourceGroup.SupportsStructureTypes, _structureTypeIdAlias) as SelectQueryBuilder;

			// The CTE column list, the outer select and both inner selects must list the same
			// columns in the same order. The structure type column appears in all of them only
			// when the group supports structure types.
			var unionCte = new CTEQueryBuilder(cteName, recursiveSelect)
				.AddField(_objectIdAlias)
				.AddField(_objectNameAlias)
				.AddField(_hierarchyLinkIdAlias)
				.AddField(_parentIdAlias)
				.AddFieldIf(SourceGroup.SupportsStructureTypes, _structureTypeIdAlias);

			recursiveSelect.RecursiveQuery = unionCte;

			// Anchor rows are the objects whose hierarchy parent is the given object, that is, its
			// direct children.
			var anchorInstancesSelect = unionCte.RecursiveUnion.AddSelect(SourceGroup,_mainTableAlias);
			FillCommonReadTreeQuery(anchorInstancesSelect, defaultParameterTableName, sourceObject, importContext);
			anchorInstancesSelect.WithTerm(_parentHierarchyTableAlias, SystemFields.ParentID, OperationType.Equal, sourceObject.ObjectID);

			// Each recursive step adds objects whose hierarchy parent is already in the CTE. For
			// example, with root 10, child 20 under 10 and grandchild 30 under 20, the anchor
			// yields 20 and the step then yields 30.
			var recursiveStepSelect = unionCte.RecursiveUnion.AddSelect(SourceGroup, _mainTableAlias);
			FillCommonReadTreeQuery(recursiveStepSelect, defaultParameterTableName, sourceObject, importContext);
			recursiveStepSelect.AddTemporaryTableJoin(cteName, "r", JoinType.Inner)
				.On.AddTerm("r", _objectIdAlias, OperationType.Equal, _parentHierarchyTableAlias, SystemFields.ParentID);

			return recursiveSelect;
		}

		/// <summary>
		/// Adds the columns and filters shared by the anchor and the recursive step: id, name,
		/// hierarchy link id, parent id and optionally type, in the order the CTE expects.
		/// </summary>
		private void FillCommonReadTreeQuery(SelectQueryBuilder query, string defaultParameterTableName, SourceObjectData sourceObject,
			ImportContext importContext)
		{
			query.AddField(_mainTableAlias, SystemFields.ObjectId, _objectIdAlias);

			// Both branches give the name column the same alias, so the CTE columns are the same
			// on every server.
			if (Database.DatabaseServer == DatabaseServerType.Oracle)
				query.AddValueField(SysFunc.CastToString(query.Field(_mainTableAlias, defaultParameterTableName)), _objectNameAlias);
			else
				query.AddField(_mainTableAlias, defaultParameterTableName, _objectNameAlias);
			
			query.AddField(_parentHierarchyTableAlias, SystemFields.ObjectLinkId, _hierarchyLinkIdAlias)
				.AddField(_parentHierarchyTableAlias, SystemFields.ParentID, _parentIdAlias)
				.AddFieldIf(SourceGroup.SupportsStructureTypes, _parentHierarchyTableAlias, SystemFields.InstanceType, _structureTypeIdAlias);

			//Добавляем связь объекта из исходного объект с объектом из иерархии
			query.AddJoin(HierarchyGroup, _parentHierarchyTableAlias, JoinType.LeftOuter)
				.On.AddTerm(_parentHierarchyTableAlias, SystemFields.ObjectId, OperationType.Equal, _mainTableAlias, SystemFields.ObjectId);
			var allowedStates = new List<int> {(int)ReferenceDataObject.States.Normal}; //показываем корни в состояниях активен и импортируются
			// The partial state is admitted only when an import context is supplied.
			if(importContext != null)
				allowedStates.Add((int)ReferenceDataObject.States.Partial);
			query.WithOneOfTerm(_mainTableAlias, SystemFields.State, allowedStates);

			// Because the deleted test on the left-joined hierarchy alias sits in WHERE, objects
			// that have no hierarchy row are excluded as well.
			query
				.WithTerm(_mainTableAlias, SystemFields.Deleted, OperationType.Equal, 0)
				.WithTerm(_parentHierarchyTableAlias, SystemFields.Deleted, OperationType.Equal, 0);

		    // Only hierarchy rows of the source object's own structure type are followed.
		    if (SourceGroup.SupportsStructureTypes)
		        query.WithTerm(_parentHierarchyTableAlias, SystemFields.InstanceType, OperationType.Equal, sourceObject.StructureTypeId);

			// This block limits rows by the OwnObject and Added flags, the same pair that drives
			// the IsAdded column in LoadSourceObjectsData.
			var instanceBlockDeleted = query.Where.AddBlock(LogicalOperatorType.And);
			{
				instanceBlockDeleted.AddTerm(_mainTableAlias, SystemFields.OwnObject, OperationType.Equal, 1);
				var instanceBlockOwnObject = instanceBlockDeleted.AddBlock(LogicalOperatorType.Or);
				instanceBlockOwnObject.AddTerm(_mainTableAlias, SystemFields.OwnObject, OperationType.Equal, 0);
				instanceBlockOwnObject.AddTerm(_mainTableAlias, SystemFields.Added, OperationType.Equal, 1);
			}

		}

		#endregion
	}
}
