/*
 * Reads one level of a simple hierarchy under the parent ids in the settings, treating no ids as
 * the root id 0. Whether main-group terms or hierarchy terms narrow the rows depends on reading
 * the root and on InheritanceLevel.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Entities;

internal sealed class EntitySimpleHierarchyReader : EntityReferenceObjectReader
{
	public EntitySimpleHierarchyReader(EntityLoadSettings settings, bool countOnlyMode, ParameterGroupsGateway groupsGateway, SessionContext sessionContext)
		: base(settings, countOnlyMode, groupsGateway, sessionContext)
	{
		ObjectIds = !settings.ObjectIds.IsNullOrEmpty() ? settings.ObjectIds.TakeIList() : new List<int> { default };
	}

	protected override void AddMainTerms(ParameterGroup mainGroup, string tableAlias, SelectQueryBuilder rootQuery, TermBlock termBlock, bool addAccessTerms)
	{
		// At the root or at level 1 the usual main terms apply; deeper reads under a parent keep
		// only access terms and leave narrowing to the hierarchy terms.
		if (Settings.InheritanceLevel == 1 || ObjectIds.Any(static id => id == default))
		{
			base.AddMainTerms(mainGroup, tableAlias, rootQuery, termBlock, addAccessTerms);
		}
		else if (addAccessTerms)
		{
			AddAccessTerms(mainGroup, tableAlias, rootQuery, termBlock, false);
		}
	}

	protected override void OnBuildingSelectQuery(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, bool appendFields)
	{
		base.OnBuildingSelectQuery(query, mainGroup, groups, appendFields);

		var isRecursiveSearch = Settings.Filter?.Terms.HasAnyRecursiveSearchField() ?? false;

		// Root reads with InheritanceLevel 0 or less and no recursive search field need no
		// hierarchy terms.
		if (ObjectIds.Any(static id => id == default) && Settings.InheritanceLevel <= 0 && !isRecursiveSearch)
		{
			return;
		}

		// The first id is stored as the parent id in the query context only when no id is the root
		// 0.
		if (!ObjectIds.Contains(default) && ObjectIds.Count > 0)
		{
			query.SetContextItem(QueryContextKeys.ParentId, ObjectIds[0]);
		}

		AddSimpleHierarchyTerms(query, mainGroup, isRecursiveSearch, Settings.InheritanceLevel);
	}
}
