/*
 * List reader for main groups with a simple hierarchy. ObjectIds defaults to the single value 0,
 * and any list without 0 is read as a selection by id. The overrides hook into the base query
 * building. OnBuildingSelectQuery adds hierarchy terms, BuildSearchQuery adds a level-based id
 * block, and AddMainTerms and AddParentIdsOneOfTerm vary with the inheritance level. Groups
 * implemented as object instances are joined to their linked reference through AddInstancesTerms.
 * Initialize sets the level and ids before a query is built.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

using static RefListExtensions;

/// <inheritdoc cref="ListReader"/>
public class SimpleHierarchyReader : ListReader
{
	/// <summary>
	/// Starts at the enum default, and Force is the only mode this class tests for.
	/// </summary>
	private BaseReferenceDataReader.LoadTreeMode _mode = default;

	private bool _sortByLevel;

	/// <summary>
	/// Starts at OnlyParent, so the parent-id EXISTS term and the level block apply until
	/// Initialize changes it.
	/// </summary>
	private int _inheritanceLevel = DataStructure.InheritanceLevel.OnlyParent;

	/// <inheritdoc cref="ListReader.ListReader(int, ObjectLoadSettings, SessionContext)"/>
	public SimpleHierarchyReader(int groupId, ObjectLoadSettings settings, SessionContext sessionContext)
		: base(groupId, settings, sessionContext)
	{
		// Значение по умолчанию для SimpleHierarchyReader
		ObjectIds = new List<int>(1) { 0 };
	}

	/// <summary>
	/// Рекурсивный запрос, не интересуют дочерние объекты.
	/// </summary>
	/// <inheritdoc cref="ReferenceObjectReader.ReferenceObjectReader(int, ObjectLoadSettings, SessionContext)"/>
	public static ReferenceObjectReader BuildForRecursiveSearch(int masterGroupId, ObjectLoadSettings settings, SessionContext sessionContext)
	{
		ArgumentsValidator.ThrowIfDatabaseIsNull(sessionContext.Database, null);
		ArgumentsValidator.ThrowIfGroupIdIsZero(masterGroupId, nameof(masterGroupId));

		var reader = new SimpleHierarchyReader(masterGroupId, settings, sessionContext);

		// With level None, NeedSkipAddingFilterTerm never skips a filter term.
		reader.Initialize(DataStructure.InheritanceLevel.None, new List<int>(1) { 0 });
		return reader;
	}

	/// <remarks>
	/// Если objectIds не указываются, то возвращается все корневые объекты
	/// </remarks>
	public void Initialize(int inheritanceLevel, List<int> objectIds)
	{
		// A null or empty list is rejected, so ObjectIds always keeps at least one entry.
		if (objectIds == null)
			throw new ArgumentNullException(nameof(objectIds));

		if (objectIds.Count == 0)
			throw new ArgumentException(nameof(objectIds));

		_inheritanceLevel = inheritanceLevel;
		ObjectIds = objectIds;
	}


	// Параметры запроса дерева
	public BaseReferenceDataReader.LoadTreeMode Mode
	{
		get => _mode;
		set => _mode = value;
	}

	public bool SortByLevel
	{
		get => _sortByLevel;
		set => _sortByLevel = value;
	}

	// -1 - все объекты ниже по иерархии
	//  0 - только объекты
	//  1 - только объекты первого уровня
	// DataStructure.InheritanceLevel.OnlyParent - Только объекты первого уровня
	internal int InheritanceLevel => _inheritanceLevel;

	protected override void OnBuildingSelectQuery(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, bool appendFields)
	{
		// Only simple hierarchies are accepted, and any other type throws with the type name.
		if (mainGroup.HierarchyType != ParameterGroupHierarchyType.Simple)
		{
			throw new InvalidOperationException(mainGroup.HierarchyType.EnumToString());
		}

		base.OnBuildingSelectQuery(query, mainGroup, groups, appendFields);

		bool searchTermWithRecursiveField = false;
		if (Settings.Filter != null)
		{
			// Проверка `HierarchyTable`-поиска добавлялась для функции PointersReader::GetReferenceObjects
			searchTermWithRecursiveField = Settings.Filter.Terms.HasAnyRecursiveSearchField(RecursiveSearchType.Any);
		}

		// Any list without 0, e.g. {15, 16}, counts as a selection by id.
		bool singleObjectSelectionByIdSearch = !ObjectIds.Contains(0);

		// Hierarchy terms are added when loading is forced, ids are selected, the level is
		// positive, or the filter has a recursive search field.
		if (Mode == BaseReferenceDataReader.LoadTreeMode.Force ||
			singleObjectSelectionByIdSearch ||
			_inheritanceLevel > 0 ||
			searchTermWithRecursiveField)
		{
			if (singleObjectSelectionByIdSearch && ObjectIds.Count > 0)
			{
				// Нужно для фильтрации дочерних объектов
				query.SetContextItem(QueryContextKeys.ParentId, ObjectIds[0]);
			}

			AddSimpleHierarchyTerms(query, mainGroup, searchTermWithRecursiveField, _inheritanceLevel, SortByLevel, Mode);
		}
	}

	internal override BuildSearchQueryResult BuildSearchQuery(BuildSearchQueryArgs searchQueryArgs)
	{
		var r = base.BuildSearchQuery(searchQueryArgs);
		var query = r.SearchQuery;

		int count = ObjectIds?.Count ?? 0;
		var simpleIdTerm = searchQueryArgs.Filter?.Terms?.FindAllSingleObjectSelection(SystemFields.Id, SystemFields.Name, SystemFields.Type)?.FirstOrDefault();
		// The block requires no single-object selection by Id, Name or Type in the filter, at
		// least one id, and a level of -1 or OnlyParent.
		if (!(simpleIdTerm is SearchTerm) && count > 0 && (_inheritanceLevel == -1 || _inheritanceLevel == DataStructure.InheritanceLevel.OnlyParent))
		{
			// Comparing with false makes a null filter or term list skip the block too. Only a
			// filter known to lack digital-structure terms proceeds.
			if (searchQueryArgs.Filter?.Terms?.HasAnySearchTermOfType(TermGroupItemType.DigitalStructure) == false)
			{
				if (!UseInstanceConfigurationTermsSettings || ObjectIds.All(x => x > 0))
				{
					// Иначе запрос не охватит объекты без родителей
					var block = query.Where.AddBlock(LogicalOperatorType.And, "OptimizeByLevel");
					// Level -1 matches ids against Id, and otherwise against ParentObjectId; with
					// ObjectIds {7} at OnlyParent this adds ParentObjectId in (7).
					var field = _inheritanceLevel < 0 ? SystemFields.Id : SystemFields.ParentObjectId;
					block.AddOneOfTerm(query.Field(query.SelectAlias, field), ObjectIds);
				}
			}
		}

		var mg = searchQueryArgs.MainGroup;
		if (mg.IsObjectsInstancesImpl)
		{
			AddInstancesTerms(mg, query);
		}

		return r;
	}

	protected override void AddMainTerms(ParameterGroup mainGroup, string tableAlias, SelectQueryBuilder rootQuery, TermBlock termBlock, bool addAccessTerms)
	{
		// The && binds tighter than ||. Base terms apply at OnlyParent, or when loading is not
		// forced and some id is 0. Otherwise only access terms are added, and only if requested.
		if (_inheritanceLevel == DataStructure.InheritanceLevel.OnlyParent || Mode != BaseReferenceDataReader.LoadTreeMode.Force && ObjectIds.Any(id => id == 0))
		{
			base.AddMainTerms(mainGroup, tableAlias, rootQuery, termBlock, addAccessTerms);
		}
		else if (addAccessTerms)
		{
			AddAccessTerms(mainGroup, tableAlias, rootQuery, termBlock, false);
		}

		// Instance terms are added on this path as well as in BuildSearchQuery.
		if (mainGroup.IsObjectsInstancesImpl)
		{
			AddInstancesTerms(mainGroup, rootQuery);
		}
	}

	protected override void AddParentIdsOneOfTerm(SelectQueryBuilder query, ParameterGroup mainGroup, string mainGroupAlias, bool skipAdding)
	{
		// Nothing is added below any level other than OnlyParent, or when skipAdding is set.
		if (skipAdding || _inheritanceLevel != DataStructure.InheritanceLevel.OnlyParent /* == 1*/)
		{
			return;
		}

		var subAlias = AliasBuilder.BuildForSubQuery(this.Alias(mainGroup));
		// A row qualifies through a correlated EXISTS when some object of the same group with the
		// same Name has its ParentObjectId among ObjectIds.
		var q = SelectQueryBuilder.Create(mainGroup, subAlias, Database)
			.SetQueryName("ParentObjectIds")
			.AddValueField(1).WithTerm(subAlias, SystemFields.Name, OperationType.Equal, mainGroupAlias, SystemFields.Name)
			.WithOneOfTerm(subAlias, SystemFields.ParentObjectId, ObjectIds);
		query.Where.AddOneOfExistsTerm(q);
	}

	private void AddInstancesTerms(ParameterGroup mainGroup, SelectQueryBuilder mainQuery)
	{
		var groups = new ParameterGroupsGateway(this);
		groups.LoadObjectsInstancesData(mainGroup);

		// The link group and the master reference group must both resolve, or this throws naming
		// the missing id property.
		var linkObjectGroup = groups.GetParameterGroup(mainGroup.ObjectsInstancesData.LinkToObjectID, true) ?? throw new InvalidOperationException(nameof(mainGroup.ObjectsInstancesData.LinkToObjectID));
		string linkObjectGroupAlias = this.Alias(linkObjectGroup);

		var objectGroup = groups.GetParameterGroup(mainGroup.ObjectsInstancesData.MasterReferenceID, true) ?? throw new InvalidOperationException(nameof(mainGroup.ObjectsInstancesData.MasterReferenceID));
		string objectGroupAlias = this.Alias(linkObjectGroup, objectGroup);

		string instanceGroupAlias = mainQuery.SelectAlias;

		var linkJoin = mainQuery.GetJoinByAlias(linkObjectGroupAlias);
		LinkSystemFields linkMainId, linkReferenceId;
		if (linkJoin == null)
		{
			// Добавляем новый join
			(_, linkReferenceId, _) = InstancesGateway.AddJoinToInstanceLink(linkObjectGroup, linkObjectGroupAlias, mainGroup, mainQuery, instanceGroupAlias, JoinType.Inner);
		}
		else
		{
			linkObjectGroupAlias = linkJoin.Alias;

			// If the link's master group is not the main group, the main side is MasterID and the
			// reference side SlaveID; otherwise they swap.
			if (linkObjectGroup.MasterGroupId != mainGroup.Key.Id)
			{
				linkMainId = LinkSystemFields.MasterID;
				linkReferenceId = LinkSystemFields.SlaveID;
			}
			else
			{
				linkMainId = LinkSystemFields.SlaveID;
				linkReferenceId = LinkSystemFields.MasterID;
			}

			// В существующем join нужно добавить условия отбора положительных значений
			linkJoin.On.AddTerm(
				linkObjectGroupAlias, linkMainId, OperationType.Equal,
				instanceGroupAlias, SystemFields.Id);

			if (linkJoin.Type != JoinType.Inner)
			{
				// Для присоединения через LEFT JOIN в WHERE обязательно добавлять условие первичного ключа
				mainQuery.WithTerm(linkObjectGroupAlias, linkReferenceId, OperationType.IsNot, Database.ValuesManager.NullValueString);
			}
		}

		var referenceJoin = mainQuery.GetJoinByAlias(objectGroupAlias);
		if (referenceJoin == null)
		{
			referenceJoin = mainQuery.AddJoin(objectGroup, objectGroupAlias, JoinType.Inner);
		}
		else
		{
			objectGroupAlias = referenceJoin.Alias;
			if (referenceJoin.Type != JoinType.Inner)
			{
				// Для присоединения через LEFT JOIN в WHERE обязательно добавлять условие первичного ключа
				mainQuery.WithTerm(objectGroupAlias, SystemFields.Id, OperationType.IsNot, Database.ValuesManager.NullValueString);
			}
		}

		// The reference join is tied to the link's reference-side column, whether the join is new
		// or reused.
		referenceJoin.On.AddTerm(
			linkObjectGroupAlias, linkReferenceId, OperationType.Equal,
			objectGroupAlias, SystemFields.Id);

		// These settings load deleted objects, and the desktop terms go into the reference join's
		// ON clause rather than WHERE.
		var ldsettings = new ObjectLoadSettings() { LoadDeleted = DeletedLoadSettings.Load };
		ReferenceTermsBuilder.AddDesktopTerms(
			objectGroupAlias,
			referenceJoin.On,
			objectGroup.SupportsDesktop,
			objectGroup.SupportsRecycleBin,
			ClientViewId,
			ldsettings,
			linked: true);
	}

	internal override bool NeedSkipAddingFilterTerm(SearchFieldParameterContext context)
	{
		var args = context.Args;
		var field = context.Field;

		// Digital-structure filters and level None never skip.
		if (args.IsDigitalStructureFilter || _inheritanceLevel == DataStructure.InheritanceLevel.None)
		{
			return false;
		}

		// A skip happens only for the default single id 0 with a parent-object filter on a
		// non-recursive field, and not when PopInvalidate is in the context.
		if (ObjectIds?.Count == 1
			&& ObjectIds[0] == 0
			&& context.IsFilterParentObject
			&& !field.IsAnyOfRecursiveTypes())
		{
			return !args.IsInContext(QueryContextKeys.PopInvalidate);
		}

		return false;
	}
}
