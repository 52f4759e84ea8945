/*
 * Extends the complex hierarchy reader so that, when the main group supports object instances,
 * each loaded object is joined to its instance row under a fixed parent instance and that
 * instance's fields are read too. Before the base builds its to-one link joins, the reader loads
 * instance metadata and builds a recursive query pairing source object ids with instance ids, plus
 * hierarchy link ids below root level. It left-joins that query on the object id, then left-joins
 * the instance group on the instance id. Instance columns are appended to the select and
 * registered as a read action group that fills an instances table.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	public class ComplexHierarchyReaderWithInstanceMode : ComplexHierarchyReader
	{
		/// <summary>
		/// Output column names of the instance recursive query; the join terms in
		/// CreateJoinToInstance and the recursive query field lists must use these same names.
		/// </summary>
		private const string _sourceObjectIdField = "SourceObjectId";
		private const string _instanceIdField = "InstanceId";
		private const string _hierarchyLinkId = "HierarchyLinkId";

		/// <summary>
		/// Set once at construction; the inner instance query keeps only instance rows whose
		/// ParentID equals this value.
		/// </summary>
		private readonly int _parentInstanceId;

		public ComplexHierarchyReaderWithInstanceMode(int groupId, int parentInstanceId, ObjectLoadSettings settings, SessionContext sessionContext)
			: base(groupId, settings, sessionContext)
		{
			_parentInstanceId = parentInstanceId;
		}

		public int ParentInstanceId => _parentInstanceId;

		internal override void BuildToOneLinksQueryPart(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, bool hierarchyOneToOneLinks = true)
		{
			// The instance join is added first, so it precedes the base's to-one link joins in the
			// query.
			TryAddInstanceLink(query, mainGroup);
			base.BuildToOneLinksQueryPart(query, mainGroup, groups, hierarchyOneToOneLinks);
		}

		private void TryAddInstanceLink(SelectQueryBuilder query, ParameterGroup mainGroup)
		{
			// Groups without instance support leave the query unchanged.
			if (!mainGroup.SupportsObjectsInstances)
				return;

			GroupsGateway.LoadObjectsInstancesData(mainGroup);

			// The instance reference ids come from this data, so without it neither the instance
			// group nor the link groups can be resolved.
			if (mainGroup.ObjectsInstancesData == null)
				throw new InvalidOperationException(nameof(mainGroup.ObjectsInstancesData));

			var instanceGroup = GroupsGateway.GetParameterGroup(mainGroup.ObjectsInstancesData.InstancesReferenceID, true, false, true);

			if (instanceGroup == null)
				throw new InvalidOperationException(nameof(instanceGroup));

			// A join already under the instance alias means instance joins and fields were added
			// to this query earlier; returning here keeps them from being added twice.
			if (query.GetJoin(Alias(instanceGroup)) != null)
				return;

			CreateJoinToInstance(query, mainGroup, instanceGroup);

			AddInstanceFields(query, instanceGroup);
		}

		/// <summary>
		/// Both joins are left outer, so objects with no matching instance still come back, with
		/// null instance columns.
		/// </summary>
		private Join CreateJoinToInstance(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroup instanceGroup)
		{
			var instanceAlias = Alias(instanceGroup);
			var hierarchyReference = new ComplexHierarchyReferenceGateway(GroupsGateway, mainGroup);
			var hierarchyGroup = hierarchyReference.HierarchyGroup;
			var hierarchyAlias = Alias(hierarchyGroup);

			var resultInstanceJoin = query.GetJoin(instanceAlias);

			if (resultInstanceJoin != null)
				return resultInstanceJoin;

			var resultInstanceCteName = $"LinkedInstanceData_{Alias(instanceGroup)}";
			var resultInstanceCtePair = query.GetJoin(resultInstanceCteName);

			// A join under the recursive query's name without the instance join means the query is
			// half-built, so this throws rather than adding a second join with that name.
			if (resultInstanceCtePair != null)
				throw new InvalidOperationException(nameof(resultInstanceJoin));

			var isRoot = ComplexHierarchyLevelObjectsType == ComplexHierarchyLevelObjectsType.Root;

			if (isRoot)
				GenerateRootInstancesCte(query, instanceGroup, resultInstanceCteName);
			else
				GenerateNonRootInstancesCte(query, instanceGroup, resultInstanceCteName);

			resultInstanceCtePair = query.AddTemporaryTableJoin(
				resultInstanceCteName,
				resultInstanceCteName,
				JoinType.LeftOuter
			);

			resultInstanceCtePair.On.AddTerm(Field(query.TableAlias, SystemFields.Id), OperationType.Equal, Field(resultInstanceCteName, _sourceObjectIdField));

			// Below root level an object can sit under several hierarchy links, so the hierarchy
			// ReferenceGroup must also match the HierarchyLinkId column.
			if (!isRoot)
				resultInstanceCtePair.On.AddTerm(Field(hierarchyAlias, SystemFields.ReferenceGroup), OperationType.Equal, Field(resultInstanceCteName, _hierarchyLinkId));

			resultInstanceJoin = query.AddJoin(instanceGroup, instanceAlias, JoinType.LeftOuter);
			resultInstanceJoin.On.AddTerm(Field(instanceAlias, SystemFields.Id), OperationType.Equal, Field(resultInstanceCteName, _instanceIdField));

			return resultInstanceJoin;
		}

		/// <summary>
		/// Builds the shared inner select over the object-to-instance link group, keeping only live
		/// links: DeletedChangelistID is 0, AddedClientViewID is 0 or the current client view, and
		/// DeletedClientViewID is not the current client view. Returns the query, the link column
		/// that holds the instance id, and the link group alias.
		/// </summary>
		private (SelectQueryBuilder, LinkSystemFields, string) BuildCommonInstancesCte(SelectQueryBuilder query, ParameterGroup instanceGroup)
		{
			var linkToObjectGroup = GroupsGateway.GetParameterGroup(instanceGroup.ObjectsInstancesData.LinkToObjectID, true);

			if (linkToObjectGroup == null)
				throw new InvalidOperationException(nameof(linkToObjectGroup));

			var linkToObjectGroupAlias = Alias(linkToObjectGroup);

			var instanceQueryInner = SelectQueryBuilder.Create(linkToObjectGroup, linkToObjectGroupAlias, Database)
				.AddField(linkToObjectGroupAlias, LinkSystemFields.SlaveID)
				.AddField(linkToObjectGroupAlias, LinkSystemFields.MasterID)
				.WithTerm(linkToObjectGroupAlias, LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0)
				.WithOneOfTerm(linkToObjectGroupAlias, LinkSystemFields.AddedClientViewID, new[] { 0, ClientViewId })
				.WithTerm(linkToObjectGroupAlias, LinkSystemFields.DeletedClientViewID, OperationType.NotEqual, ClientViewId);

			var instanceAlias = Alias(instanceGroup);

			// Whichever side of the link belongs to the instance group holds the instance id; e.g.
			// when the link's MasterGroupId equals the instance group id, MasterID is joined to
			// the instance Id.
			var instanceGroupMasterLinkFieldName =
				linkToObjectGroup.MasterGroupId == instanceGroup.Key.Id
				? LinkSystemFields.MasterID
				: LinkSystemFields.SlaveID;

			var instanceJoin = instanceQueryInner.AddJoin(instanceGroup, instanceAlias, JoinType.Inner);
			instanceJoin.On.AddTerm(Field(linkToObjectGroupAlias, instanceGroupMasterLinkFieldName), OperationType.Equal, Field(instanceAlias, SystemFields.Id));
			instanceJoin.On.AddTerm(Field(instanceAlias, SystemFields.ParentID), OperationType.Equal, _parentInstanceId);

			// Further terms on the instance rows are appended to the inner query's WHERE clause.
			ReferenceTermsBuilder.AddDesktopTerms(this, instanceGroup, instanceAlias, instanceQueryInner.Where, false, false);

			return (instanceQueryInner, instanceGroupMasterLinkFieldName, linkToObjectGroupAlias);
		}

		/// <summary>
		/// Root level: the recursive query yields SourceObjectId and InstanceId only, with no
		/// hierarchy link column.
		/// </summary>
		private void GenerateRootInstancesCte(SelectQueryBuilder query, ParameterGroup instanceGroup, string cteName)
		{
			// The name is derived from the instance alias, so a recursive query with this name
			// already in the list means it was generated for this query before.
			if (query.RecursiveQueriesList.Any(x => x.Table == cteName))
				return;

			var (instanceQueryInner, instanceGroupMasterLinkFieldName, linkToObjectGroupAlias) = BuildCommonInstancesCte(query, instanceGroup);

			var digitalStructureCteQuery = GetDigitalStructureCteQuery(instanceGroup.Key.Id);

			// When a digital structure query exists for the instance group, the inner join keeps
			// only link rows whose instance-side column matches its Ref_s_ObjectID.
			if (digitalStructureCteQuery != null)
			{
				var digitalStructureCteName = digitalStructureCteQuery.Table;
				var digitalStructureCteAlias = digitalStructureCteName;

				var digitalStructureCte = instanceQueryInner
					.AddTemporaryTableJoin(digitalStructureCteName, digitalStructureCteAlias, JoinType.Inner);

				digitalStructureCte.On.AddTerm(Field(digitalStructureCteAlias, "Ref_s_ObjectID"), OperationType.Equal, Field(linkToObjectGroupAlias, instanceGroupMasterLinkFieldName));
			}

			// The inner select's columns are added in the order SlaveID, MasterID, the same order
			// as the names listed here.
			var digitalStructureCteQueryRecursive = query.CreateRecursiveQuery(Table(cteName, true));
			digitalStructureCteQueryRecursive.RecursiveUnion.AddSelectQuery(instanceQueryInner, true);
			digitalStructureCteQueryRecursive
				.AddField(_sourceObjectIdField)
				.AddField(_instanceIdField);
		}

		/// <summary>
		/// Non-root level: also joins the instance-to-hierarchy link group and selects its opposite
		/// key as a third column, which becomes HierarchyLinkId.
		/// </summary>
		private void GenerateNonRootInstancesCte(SelectQueryBuilder query, ParameterGroup instanceGroup, string cteName)
		{
			if (query.RecursiveQueriesList.Any(x => x.Table == cteName))
				return;

			var linkToHierarchyGroup = GroupsGateway.GetParameterGroup(instanceGroup.ObjectsInstancesData.LinkToHierarchyID, true);

			if (linkToHierarchyGroup == null)
				throw new InvalidOperationException(nameof(linkToHierarchyGroup));

			var linkToHierarchyGroupAlias = Alias(linkToHierarchyGroup);

			LinkSystemFields
				linkToHierarchyGroupDirectKeyFieldName,
				linkToHierarchyGroupReverseKeyFieldName;

			// The direct key is the side of the hierarchy link that matches the instance id from
			// the object link; the reverse key is the other side, selected as the hierarchy link
			// id.
			var isInstanceGroupMasterInHierarchyGroup = linkToHierarchyGroup.MasterGroupId == instanceGroup.Key.Id;
			if (!isInstanceGroupMasterInHierarchyGroup) // слэйв свойство во внешнем справочнике
			{
				linkToHierarchyGroupDirectKeyFieldName = LinkSystemFields.SlaveID;
				linkToHierarchyGroupReverseKeyFieldName = LinkSystemFields.MasterID;
			}
			else // мастер свойство во внешнем справочнике
			{
				linkToHierarchyGroupDirectKeyFieldName = LinkSystemFields.MasterID;
				linkToHierarchyGroupReverseKeyFieldName = LinkSystemFields.SlaveID;
			}

			var (instanceQueryInner, instanceGroupMasterLinkFieldName, linkToObjectGroupAlias) = BuildCommonInstancesCte(query, instanceGroup);

			instanceQueryInner.AddField(linkToHierarchyGroupAlias, linkToHierarchyGroupReverseKeyFieldName);

			var linkToHierarchyGroupJoin = instanceQueryInner.AddJoin(linkToHierarchyGroup, linkToHierarchyGroupAlias, JoinType.Inner);
			linkToHierarchyGroupJoin.On.AddTerm(Field(linkToObjectGroupAlias, instanceGroupMasterLinkFieldName), OperationType.Equal, Field(linkToHierarchyGroupAlias, linkToHierarchyGroupDirectKeyFieldName));

			// Same liveness rules as the object link: not deleted in a changelist, added globally
			// or in this client view, not deleted in this client view.
			instanceQueryInner
				.WithTerm(linkToHierarchyGroupAlias, LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0)
				.WithOneOfTerm(linkToHierarchyGroupAlias, LinkSystemFields.AddedClientViewID, new[] { 0, ClientViewId })
				.WithTerm(linkToHierarchyGroupAlias, LinkSystemFields.DeletedClientViewID, OperationType.NotEqual, ClientViewId);

			var linkToHierarchyGroupQuery = GetDigitalStructureCteQuery(instanceGroup.ObjectsInstancesData.MasterReferenceID);

			// When a digital structure query exists for the master reference, the hierarchy link
			// id must be one of that query's Ref_s_HierarchyLinkID values.
			if (linkToHierarchyGroupQuery != null)
			{
				var linkToHierarchyGroupQueryAlias = Table(linkToHierarchyGroupQuery.Table, true);

				var digitalStructureCte = SelectQueryBuilder
					.Create(linkToHierarchyGroupQuery.Table, linkToHierarchyGroupQueryAlias, Database, keepAliasAsIs: false, true)
					.AddField(linkToHierarchyGroupQueryAlias, "Ref_s_HierarchyLinkID");

				instanceQueryInner.WithOneOfTerm(linkToHierarchyGroupAlias, linkToHierarchyGroupReverseKeyFieldName, digitalStructureCte);
			}

			var instanceQueryInnerRecursive = query.CreateRecursiveQuery(Table(cteName, true));
			instanceQueryInnerRecursive.RecursiveUnion.AddSelectQuery(instanceQueryInner, true);
			instanceQueryInnerRecursive
				.AddField(_sourceObjectIdField)
				.AddField(_instanceIdField)
				.AddField(_hierarchyLinkId);
		}

		/// <summary>
		/// Only groups that implement instances, and only when read actions exist, get columns and
		/// a read action group.
		/// </summary>
		protected void AddInstanceFields(SelectQueryBuilder query, ParameterGroup instanceGroup)
		{
			if (instanceGroup?.IsObjectsInstancesImpl != true || _readActions == null)
				return;

			// The instances table is created with as many slots as the instance group has
			// parameters.
			var instancesTable = AddTable(SystemDataSetTables.InstancesTable, instanceGroup.Parameters.Count);

			ReadActionGroup actions;

			// query.FieldCount is read before any instance field is added, so it is the index of
			// the first instance column; the non-root group also takes the hierarchy read action
			// group, the root group the data set.
			if (HierarchyReadActionGroup != null)
				actions = new NotRootInstancesReadActionGroup(query.FieldCount, _readActions.Table, instancesTable, instanceGroup, query, HierarchyReadActionGroup);
			else
				actions = new RootInstancesReadActionGroup(query.FieldCount, DataSet, _readActions.Table, instancesTable, instanceGroup, query);

			foreach (var p in instanceGroup.SystemParameters)
			{
				if (p == SystemFields.Id)
					continue;

				AddInstanceParameter(p, instanceGroup, query, actions);
			}

			// Ordinary and extended parameters are both filtered through CanAddInstanceParameter.
			ParameterGroupAddParameters.AddGroupParameters(instanceGroup, query, actions, canAddParameterFunc: CanAddInstanceParameter);
			ParameterGroupAddParameters.AddGroupExtendedParameters(instanceGroup, query, actions, canAddParameterFunc: CanAddInstanceParameter);

			// The action group is registered only after all its columns have been added.
			_readActions.Actions.Add(actions);
		}

		internal static void AddInstanceParameter(SystemFields systemParameter, ParameterGroup instanceGroup, SelectQueryBuilder query, ReadActionGroup readActions) => BaseReferenceDataReader.AddHierarchyParameter(systemParameter, instanceGroup, query, readActions);

		/// <summary>
		/// A null InstancesParameters list means no instance parameters at all, not all of them. A
		/// listed parameter is added if CanLoad allows it; an unlisted extended parameter is added
		/// only when a filter term refers to it. E.g. extended parameter 57, not listed but named
		/// in a filter term, is added.
		/// </summary>
		private bool CanAddInstanceParameter(ParameterInfo parameter)
		{
			if (Settings.InstancesParameters == null)
				return false;

			if (!CanLoad(parameter))
				return false;

			if (Settings.InstancesParameters.Contains(parameter.Key.Id))
				return true;

			if (!parameter.IsExtended || Settings.Filter == null)
				return false;

			return
				Settings
				.Filter
				.Terms
				.FindParameterTerm(parameter.Key.Id) != null;
		}
	}
}
