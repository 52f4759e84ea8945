using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;
#nullable enable
internal static class ExistingLinkChecker
{
	/// <summary>
	/// Возвращает набор идентификаторов связей, у которых родительский или дочерний объект
	/// не доступен с полными правами, либо null, если таких связей нет.
	/// </summary>
	public static HashSet<Guid>? GetAddedLinkGuids(
		ComplexHierarchyReferenceGateway gateway,
		ICollection<HierarchyLinkData> links)
	{
		// The check is skipped with null when desktops are unsupported, there is no client view,
		// or there are no links.
		if (!WorksOnDesktop(gateway) || links.Count == 0)
		{
			return null;
		}
		
		var addedLinks = new HashSet<Guid>();
		
		HashSet<int>? existingObjectIds = null;
		// Parent and child ids are deduplicated and queried in chunks no larger than the
		// database's IN list limit; with a limit of 1000, 2500 ids take 3 queries.
		foreach (var segment in links
			// В запросе выборки нельзя указать более определенного количества элементов,
			// поэтому разбиваем объекты на пачки, чтобы сэкономить на запросах.
			.Select(l => l.ObjectId)
			.Union(links.Select(l => l.ParentId))
			.Distinct()
			.ToArray()
			.SplitBySegments(gateway.Database.Features.MaxInListItemsCount))
		{
			Query query = SelectQueryBuilder.Create(gateway.MasterGroup, gateway.Database)
				.SetQueryName("059BB32E-938D-4F13-83C2-6036A0E6807E")
				.AddField(SystemFields.ObjectId)
				.WithTerm(SystemFields.Access, "=", AccessMode.FullAccess)
				.WithOneOfTerm(SystemFields.ObjectId, segment);
			
			var currentObjectIds = query.ExecuteHashSet<int>(0, true);

			// The first chunk's set is reused as the accumulator, which avoids an extra copy.
			if (existingObjectIds == null)
			{
				existingObjectIds = currentObjectIds;
				continue;
			}

			existingObjectIds.AddRange(currentObjectIds);
		}

		// This ensures a set exists before the loop below; with it empty, every link is reported.
		existingObjectIds ??= new HashSet<int>();
		
		foreach (var link in links)
		{
			// A link is reported if either end is missing from the full access result, for example
			// when a parent is visible with only partial rights.
			if ((!existingObjectIds.Contains(link.ParentId) ||
				 !existingObjectIds.Contains(link.ObjectId)))
			{
				addedLinks.Add(link.Guid);
			}
		}

		// Null rather than an empty set means nothing was found, and IsAddedLink treats null as
		// false.
		return addedLinks.Count == 0 ? null : addedLinks;
	}

	/// <summary>
	/// True when the gateway works on a desktop: a client view of a reference that supports them.
	/// </summary>
	public static bool WorksOnDesktop(ComplexHierarchyReferenceGateway gateway) =>
		gateway.MasterGroup.SupportsDesktop && gateway.ClientViewId != 0;

	public static bool IsAddedLink(HashSet<Guid>? addedLinks, HierarchyLinkData link)
	{
		return addedLinks?.Contains(link.Guid) == true;
	}
}
