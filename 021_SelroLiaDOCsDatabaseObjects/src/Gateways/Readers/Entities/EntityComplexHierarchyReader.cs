/*
 * Reads entities that sit in a complex hierarchy, adding the hierarchy table's fields to the
 * select query built by the base entity reader. The constructor resolves the hierarchy group from
 * the settings' master group and keeps only its id. When the query is built, the group is loaded
 * again with parameter descriptions and checked before the base class proceeds. AddHierarchyFields
 * then puts the object, parent and inheritance level columns, plus any requested hierarchy
 * parameters, into one read action group and registers it with the reader's read actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Tables;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Entities
{
	/// <summary>
	/// Сущности объектов сложной иерархии
	/// </summary>
	internal sealed class EntityComplexHierarchyReader : EntityReferenceObjectReader
	{
		/// <summary>
		/// AddHierarchyFields adds these fields on its own or never takes them from a request, so a
		/// requested negative id that names one of them is skipped.
		/// </summary>
		public static readonly HashSet<SystemFields> SystemParameters = new HashSet<SystemFields>
											 {
												 SystemFields.HierarchyLinkId,
												 SystemFields.ObjectId,
												 SystemFields.ParentId,
												 SystemFields.InheritanceLevel
											 };

		private readonly Int32 _hierarchyGroupId;

		/// <summary>
		/// Uses a single object id of 0, so ComplexHierarchyParentId is 0.
		/// </summary>
		public EntityComplexHierarchyReader(EntityLoadSettings settings, bool countOnlyMode,
		  ParameterGroupsGateway groupsGateway, SessionContext sessionContext)
		  : this(settings, countOnlyMode, new List<int> { 0 }, groupsGateway, sessionContext)
		{

		}

		public EntityComplexHierarchyReader(EntityLoadSettings settings, bool countOnlyMode,
		  IList<Int32> objectIds, ParameterGroupsGateway groupsGateway, SessionContext sessionContext)
		  : base(settings, countOnlyMode, groupsGateway, sessionContext)
		{
			var hierarchyGroup = groupsGateway.GetHierarchyGroup(settings.MasterGroupId);
			_hierarchyGroupId = hierarchyGroup.Key.Id;
			ObjectIds = objectIds;
		}

		#region IDataReader

		/// <summary>
		/// The first element of ObjectIds serves as the parent id, so the list must hold at least
		/// one element.
		/// </summary>
		protected internal override Int32 ComplexHierarchyParentId => ObjectIds[0];

		protected internal override Int32 ComplexHierarchyInheritanceLevel => Settings.InheritanceLevel;

		protected internal override sealed bool AllowLevelObjectsQuery => true;


		protected override void OnBuildingSelectQuery(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, Boolean appendFields = true)
		{
			var hierarchyGroup = GroupsGateway.GetParameterGroup(_hierarchyGroupId, loadParameterDescriptions: true)
								 ?? throw new InvalidOperationException($"Hierarchy `{_hierarchyGroupId}` not found");

			// The group is reloaded and checked here rather than trusted from the constructor, so
			// a hierarchy of another master group or a group of another type stops the query
			// before any field is added.
			if (hierarchyGroup.MasterGroupId != mainGroup.Key.Id)
			{
				throw new InvalidOperationException($"The hierarchy `{hierarchyGroup.Caption}` does not belong to the required group `{mainGroup.Caption}`");
			}

			if (hierarchyGroup.GroupType != ParameterGroupType.HierarchyTable)
			{
				throw new InvalidOperationException($"The group `{hierarchyGroup.Caption}` is not a hierarchy");
			}

			base.OnBuildingSelectQuery(query, mainGroup, groups, appendFields);
		}

		protected override void AddHierarchyFields(SelectQueryBuilder query, ParameterGroup hierarchyGroup)
		{
			// The three fixed fields plus one per requested hierarchy parameter; for example, two
			// requested parameters give 5.
			var indexFields = (Settings.HierarchyParameters?.Count ?? 0) + 3;
			var table = AddTable(hierarchyGroup, indexFields);
			var readActions = new EntityHierarchyReadActionGroup(query.FieldCount, table, hierarchyGroup, query);

			// The object and its parent under the client's numbers of them (-2, -15), which a
			// hierarchy entity's mapping reads.
			AddHierarchyParameter(SystemFields.s_ObjectID, hierarchyGroup, query, readActions, SystemFields.ObjectId);
			AddHierarchyParameter(SystemFields.s_ParentID, hierarchyGroup, query, readActions, SystemFields.ParentId);
			AddHierarchyParameter(SystemFields.InheritanceLevel, hierarchyGroup, query, readActions);

			if (Settings.HierarchyParameters != null)
			{
				foreach (var parameterId in Settings.HierarchyParameters)
				{
					if (parameterId < 0)
					{
						// A negative id names a system field by its negated value: -n maps to the
						// field whose value is n.
						var systemField = (SystemFields)(-parameterId);

						// The field is added only if it isn't in SystemParameters, so the object,
						// parent and level are not added twice, and only if the hierarchy group
						// has that system field.
						if (!SystemParameters.Contains(systemField)
						&& hierarchyGroup.SystemParameters.Contains(systemField))
						{
							AddHierarchyParameter(systemField, hierarchyGroup, query, readActions);
						}

						continue;
					}

					// Ids that are not among the group's parameters are skipped without error.
					var parameterInfo = hierarchyGroup.Parameters.Find(parameterId);

					if (parameterInfo == null)
					{
						continue;
					}

					AppendParameter(parameterInfo, hierarchyGroup, query, readActions);
				}
			}

			// The group is registered only after all fields are added, so it holds every hierarchy
			// column of this query.
			_readActions.Actions.Add(readActions);
		}

		#endregion
	}
}
