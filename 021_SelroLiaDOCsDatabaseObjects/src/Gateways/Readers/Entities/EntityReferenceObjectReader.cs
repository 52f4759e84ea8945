/*
 * Builds the SQL select that reads objects of one reference, together with the columns and read
 * actions that map each result row back to object data. BuildSelectQuery clears earlier state,
 * resolves the main and additional parameter groups from the load settings, and then fills one
 * query builder in a fixed order: CTE, filter, read actions, search, columns, to-one links, terms,
 * sorting and the result wrapper. AddGroupParameters picks the columns. Negative ids are system
 * fields, tracked in a set so each is added once, and positive ids are searched first in the group
 * and then in its one-to-one tables. Those tables are joined lazily and only once each. SetupLink
 * reuses the same column logic for a linked reference.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data.Search;
using ParameterInfo = SelroLia.DOCs.Data.ParameterInfo;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Entities;

/// <summary>
/// Ридер объектов по указанному справочнику.
/// </summary>
public abstract class EntityReferenceObjectReader : BaseReferenceDataReader
{
	/// <summary>
	/// Holds the first requested object id, or 0 when no ids are given.
	/// </summary>
	private readonly int _objectId;

	protected EntityReferenceObjectReader(EntityLoadSettings settings, bool countOnlyMode, ParameterGroupsGateway groupsGateway, SessionContext sessionContext)
		: base(settings.MasterGroupId, settings, sessionContext, groupsGateway)
	{
		CountOnlyMode = countOnlyMode;

		// FirstOrDefault on an empty list gives 0, and the null check covers a missing list, so
		// both cases end up as 0.
		_objectId = Settings.ObjectIds?.FirstOrDefault() ?? 0;
	}

	/// <summary>
	/// Параметры загрузки.
	/// </summary>
	public EntityLoadSettings Settings => (EntityLoadSettings)base.Settings;
	/// <summary>
	/// Если ReferenceLoadSettings.LoadHierarchy = true
	/// значение должно быть родительским идентификатором рабочих мест иерархии.
	/// </summary>
	protected internal override int ComplexHierarchyParentId => _objectId;

	/// <summary>
	/// When Parameters is null, the lifted comparison is false, so the page size is 1000. Five
	/// parameters give 2000 and eleven give 1000.
	/// </summary>
	public override int PageSize => (Settings.Parameters?.Count <= 10) ? 2000 : 1000;
	public override int Capacity
	{
		get
		{
			// A requested Count of 500 with a page size of 2000 gives 500. A Count of 0 falls back
			// to base.Capacity, and either value is capped at PageSize.
			var capacity = (Settings.Count > 0) ? Settings.Count : base.Capacity;
			var pageSize = PageSize;

			return capacity <= pageSize ? capacity : pageSize;
		}
	}

	/// <inheritdoc />
	protected internal sealed override bool LoadHierarchy => base.LoadHierarchy && Settings.LoadHierarchy;

	protected override int GetGroupId()
	{
		return Settings.MasterGroupId;
	}

	protected override ParameterGroupCollection GetAdditionalGroups(out IEnumerable<int> additionalParameters)
	{
		additionalParameters = null;

		return GroupsGateway.GetParameterGroups(Settings);
	}

	protected override SelectQueryBuilder BuildSelectQuery()
	{
		// Both collections are cleared first, so a repeated build does not carry data or aliases
		// over from an earlier query.
		DataSet.Clear();
		Aliases.Clear();

		var group = GetMainGroup();

		// With three requested parameters this is 5. The value is passed on to CreateReadActions.
		var jTablesCount = (Settings.Parameters?.Count ?? 0) + 2;
		var additionalGroups = GetAdditionalGroups(out var additionalParameters);
		// A hierarchy-table group takes its column list from HierarchyParameters and not from
		// Parameters.
		var parameters = (group.GroupType == ParameterGroupType.HierarchyTable) ? Settings.HierarchyParameters : Settings.Parameters;

		// The CTE alias produced here is needed later by AddHasChildrenTerms and BuildResultQuery,
		// so this call must come before them.
		var resultQuery = CreateQuery(group, out string digitalStructureCteAlias);

		AddDigitalStructureCte(group, resultQuery);

		BuildIteratorFilter(group, additionalGroups);
		// The read actions must exist before AddGroupParameters, which adds entries to
		// _readActions for every column it appends.
		CreateReadActions(resultQuery, group, jTablesCount);

		OnBuildingSelectQuery(resultQuery, group, additionalGroups);
		AddSearchQuery(resultQuery, group);
		AddGroupParameters(group, additionalGroups, resultQuery, _readActions, parameters);
		BuildToOneLinksQueryPart(resultQuery, group, additionalGroups);
		TryAddCatalogFoldersTerm(resultQuery, group);
		AddHasChildrenTerms(resultQuery, group, digitalStructureCteAlias, _readActions);
		OnAddingQueryTerms(resultQuery, group, additionalGroups);
		AddSorting(resultQuery, group, additionalGroups);
		OnBuildSelectQuery(resultQuery, group, additionalGroups);

		return BuildResultQuery(resultQuery, group, digitalStructureCteAlias);
	}

	internal override void SetupLink(SelectQueryBuilder mainQuery, ParameterGroup mainGroup, ParameterGroupCollection parameterGroups, ParameterGroup linkGroup, ParameterGroup linkReferenceGroup, ReadActionGroup linkReadAction, Join linkReferenceJoin, string linkGroupAlias, bool addDesktopTerms)
	{
		// Link settings are found by the link group's id. Their Parameters list chooses which
		// columns of the linked reference are selected.
		var linkSettings = Settings.FindLink(linkGroup.Key.Id);
		var parameters = linkSettings.Parameters;

		AddGroupParameters(linkReferenceGroup, parameterGroups, mainQuery, linkReadAction, parameters, linkGroup);

		if (addDesktopTerms)
		{
			// The terms are added to the ON condition of the link join, so they restrict only the
			// joined rows and not the main rows.
			AddTerms(linkReferenceGroup, linkGroupAlias, mainQuery, linkReferenceJoin.On, addAccessTerms: true);
		}
		else
		{
			AddNotDesktopTerms(mainGroup, linkGroupAlias, mainQuery, linkReferenceJoin.On, addAccessTerms: true);
		}
	}

	internal override bool IsContainInSettings(ParameterGroup group)
	{
		base.IsContainInSettings(group);

		// The result depends only on whether the settings hold a link for this group's id.
		return Settings.FindLink(group.Key.Id) != null;
	}

	internal override ToOneLinkToParameters CreateToOneLinkToParameters(ParameterGroup linkGroup)
	{
		var linkToParameters = base.CreateToOneLinkToParameters(linkGroup);
		linkToParameters.HasLinkedParameter = (Settings.FindLink(linkToParameters.LinkId) != null);

		if (!linkToParameters.HasLinkedParameter)
		{
			// A link that is only used for ordering still counts as having a linked parameter.
			linkToParameters.HasLinkedParameter = Settings.OrderParameters.Any(x => x.LinkId == linkToParameters.LinkId);
		}

		return linkToParameters;
	}

	private void AddGroupParameters(ParameterGroup group, ParameterGroupCollection groups, SelectQueryBuilder query, ReadActionGroup readActions, IReadOnlyCollection<int> parameters, ParameterGroup linkGroup = null)
	{
		var isFolder = group.GroupType == ParameterGroupType.HierarchyTable;
		// The set is seeded with Owner for folders and ParentCatalogFolder otherwise. A requested
		// negative id for that field is then skipped in the loop without adding a column.
		var systemParameters = new HashSet<SystemFields>
		{
			isFolder ? SystemFields.Owner : SystemFields.ParentCatalogFolder
		};

		// Icon and object type are added only for Reference and HierarchyTable groups. Each is
		// also recorded in the set so a later request for it is skipped.
		if (group.GroupType is ParameterGroupType.Reference or ParameterGroupType.HierarchyTable)
		{
			AddParameter(SystemFields.Icon, systemParameters, group, query, readActions, linkGroup);
			AddParameter(SystemFields.ObjectType, systemParameters, group, query, readActions, linkGroup);
		}

		// The object's id, version and class, which an entity's mapping reads from every row under
		// the client's numbers of them (-2, -3, -13).
		if (!isFolder)
		{
			AddParameter(SystemFields.s_ObjectID, systemParameters, group, query, readActions, linkGroup);
			AddParameter(SystemFields.s_Version, systemParameters, group, query, readActions, linkGroup);
			AddParameter(SystemFields.s_ClassID, systemParameters, group, query, readActions, linkGroup);
		}

		if (group.GroupType == ParameterGroupType.HierarchyTable)
		{
			AddParameter(SystemFields.Title, systemParameters, group, query, readActions, linkGroup);
		}
		else if (isFolder)
		{
			AddParameter(SystemFields.Owner, systemParameters, group, query, readActions, linkGroup);
			AddParameter(SystemFields.CreationDate, systemParameters, group, query, readActions, linkGroup);
			AddParameter(SystemFields.Modifier, systemParameters, group, query, readActions, linkGroup);
		}

		// A null list leaves only the system columns chosen above.
		if (parameters == null)
		{
			return;
		}

		// Both collections stay null until a parameter is missing from the main group, so groups
		// that have all their parameters never look up one-to-one tables.
		List<ParameterGroup> oneToOneLinkGroups = null;
		Dictionary<ParameterGroup, ParameterGroupReadAction> oneToOneTablesReadActions = null;

		foreach (var parameterId in parameters)
		{
			if (parameterId < 0)
			{
				// A negative id is the negated SystemFields value.
				var systemParameter = (SystemFields)(-parameterId);
				if (systemParameters.Contains(systemParameter))
				{
					continue;
				}

				// A system field the group does not support is silently ignored. The client asks by
				// the s_ number (-9: s_AuthorID), which names the group's AuthorId.
				if (group.SystemParameters.Contains(SearchField.ToPlainField(systemParameter)))
				{
					AddParameter(systemParameter, group, query, readActions, linkGroup);
				}

				continue;
			}

			// A positive id that is neither in the group nor in any one-to-one table is dropped
			// without an error.
			var parameter = group.Parameters.Find(parameterId);
			if (parameter == null)
			{
				if (oneToOneLinkGroups == null)
				{
					oneToOneLinkGroups = GetOptimizedOneToOneTables(group, groups);
				}

				// The loop does not stop at the first match, so every one-to-one table that holds
				// the id gets a join and its own column.
				foreach (var oneToOneLinkGroup in oneToOneLinkGroups)
				{
					parameter = oneToOneLinkGroup.Parameters.Find(parameterId);
					if (parameter == null)
					{
						continue;
					}

					var linkReadAction = AddGroupJoin(oneToOneLinkGroup, group, query, readActions, ref oneToOneTablesReadActions, linkGroup);

					AppendParameter(parameter, oneToOneLinkGroup, query, linkReadAction, linkGroup);
				}

				continue;
			}

			AppendParameter(parameter, group, query, readActions, linkGroup);
		}
	}

	private ParameterGroupReadAction AddGroupJoin(ParameterGroup additionalGroup, ParameterGroup group, SelectQueryBuilder query, ReadActionGroup readActions,
		ref Dictionary<ParameterGroup, ParameterGroupReadAction> oneToOneTablesReadActions, ParameterGroup linkGroup)
	{
		// The dictionary is created on first use through the ref parameter. Later calls return the
		// cached read action, so each one-to-one table is joined and read only once.
		if (oneToOneTablesReadActions == null)
		{
			oneToOneTablesReadActions = new Dictionary<ParameterGroup, ParameterGroupReadAction>();
		}
		else if (oneToOneTablesReadActions.TryGetValue(additionalGroup, out var readAction))
		{
			return readAction;
		}

		// The read action is built before the join is added, and the pair is cached under the
		// additional group.
		var linkReadAction = BuildGroupReadAction(additionalGroup, query, readActions, linkGroup);
		AddOneToOneTableJoin(linkGroup, group, query, additionalGroup);
		oneToOneTablesReadActions.Add(additionalGroup, linkReadAction);

		return linkReadAction;
	}

	internal static void AppendParameter(ParameterInfo parameter, ParameterGroup group, SelectQueryBuilder query, ReadActionGroup readActions, ParameterGroup linkGroup = null)
	{
		if (parameter is ExtendedParameterInfo autoViewParameter)
		{
			// The auto-view join is fetched or added before the duplicate check, so parameters
			// that share a view also share one join.
			var autoViewJoin = AutoViewJoinBuilder.GetOrAddAutoViewJoin(linkGroup, group, query, autoViewParameter);
			if (FieldReadAction.ParameterExists(autoViewParameter, readActions.Table))
			{
				return;
			}

			// The read action records query.FieldCount before AddField runs. With 7 fields already
			// present, it reads ordinal 7, which is the column added next, so Create must stay
			// before AddField.
			readActions.Create(autoViewParameter, query.FieldCount, readActions.Table);

			var parameterName = AutoViewFieldNameGenerator.Generate(query.Database.DatabaseServer, autoViewParameter);
			query.AddField(autoViewJoin.Alias, parameterName, DbSystemObjectsNameFactory.Alias(autoViewJoin.Alias, autoViewParameter));
		}
		else
		{
			readActions.Create(parameter, query.FieldCount, readActions.Table);

			query.AddField(linkGroup, group, parameter);
		}
	}

	/// <summary>
	/// Adds the column and records the field in the set, so later requests for the same system
	/// field in the parameter list are skipped.
	/// </summary>
	private static void AddParameter(SystemFields systemParameter, ISet<SystemFields> systemParameters, ParameterGroup ownerGroup, SelectQueryBuilder query, ReadActionGroup readActions, ParameterGroup linkGroup = null)
	{
		AddParameter(systemParameter, ownerGroup, query, readActions, linkGroup);

		systemParameters.Add(systemParameter);
	}
}
