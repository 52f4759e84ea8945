/*
 * Finds which proposed hierarchy links would close a cycle and returns their Guids. It first
 * builds a child-to-parents map from the proposed links plus the ancestor chains read from the
 * hierarchy table level by level. It then walks upward from each link's parent through that map,
 * looking for the link's child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
	internal static class LoopingChecker
	{
		private const string HierAlias = "h";

		public static List<Guid> Check(
			ComplexHierarchyReferenceGateway gateway,
			List<CheckHierarchyLinkData> links)
		{
			if (gateway == null)
				throw new ArgumentNullException(nameof(gateway));
			if (links == null)
				throw new ArgumentNullException(nameof(links));

			var parentsMap = GetParentsMap(gateway, links);
			var unexecutedGuids = new List<Guid>();

			foreach (var link in links)
			{
				if (!CantAddHierarchyLink(link.ChildId, link.ParentId, parentsMap))
					continue;

				unexecutedGuids.Add(link.Guid);
			}

			return unexecutedGuids;
		}

		private static Dictionary<int, HashSet<int>> GetParentsMap(
			ComplexHierarchyReferenceGateway gateway,
			List<CheckHierarchyLinkData> links)
		{
			var parentsMap = new Dictionary<int, HashSet<int>>(links.Count);

			foreach (var link in links)
				AddToMap(link.ChildId, link.ParentId, parentsMap);

			var parentIds = links
				.Select(hl => hl.ParentId)
				.Distinct()
				.ToList();

			using (var session = new DatabaseSession(gateway.Database))
			{
				// Each pass reads the undeleted hierarchy rows for the current level's ids and
				// makes their parents the next level; the loop ends when a level returns no rows.
				while (parentIds.Count > 0)
				{
					var query = SelectQueryBuilder.Create(gateway.HierarchyGroup, HierAlias, gateway.Database)
						.WithNoLock()
						.AddField(HierAlias, SystemFields.ObjectId)
						.AddField(HierAlias, SystemFields.ParentId)
						.WithOneOfTerm(HierAlias, SystemFields.ObjectId, parentIds);

					query.EncryptionSupported = gateway.EncryptionSupported;

					gateway.AddAdditionalTerms(query.Where, HierAlias, DeletedLoadSettings.NotLoad);

					using (var reader = query.ExecuteReader())
					{
						// The query has already run, so the list can be reused to gather the next
						// level.
						parentIds.Clear();

						while (reader.Read())
						{
							var objectId = reader.GetInt32(0);
							var parentId = reader.GetInt32(1);

							AddToMap(objectId, parentId, parentsMap);
							parentIds.Add(parentId);
						}
					}
				}

				return parentsMap;
			}
		}

		private static void AddToMap(int childId, int parentId, Dictionary<int, HashSet<int>> parentsMap)
		{
			if (parentsMap.TryGetValue(childId, out var parents))
				parents.Add(parentId);
			else
				parentsMap.Add(childId, new HashSet<int> { parentId });
		}

		private static bool CantAddHierarchyLink(int childId, int parentId, Dictionary<int, HashSet<int>> parentsMap)
		{
			// A link whose child equals its parent is not reported here.
			if (childId == parentId)
				return false;

			var checkedIds = new HashSet<int> { childId };

			return CantAddHierarchyLinkCore(childId, parentId, checkedIds, parentsMap);
		}

		private static bool CantAddHierarchyLinkCore(int checkedObjectId, int objectId, HashSet<int> checkedIds, Dictionary<int, HashSet<int>> parentsMap)
		{
			// checkedIds starts with the child, so meeting an id already in the set reports a
			// cycle only when that id is the child. Example: existing row 3 under 5, new link
			// child 5, parent 3. The walk adds 3, follows its parent 5, fails to add 5 and returns
			// 5 == 5, true.
			if (!checkedIds.Add(objectId))
				return checkedObjectId == objectId;

			if (parentsMap.TryGetValue(objectId, out var parents))
			{
				foreach (var parent in parents)
				{
					// Each branch gets its own copy of the visited set, so ids seen on a sibling
					// path do not cut this path short.
					if (CantAddHierarchyLinkCore(checkedObjectId, parent, new HashSet<int>(checkedIds), parentsMap))
						return true;
				}
			}

			return false;
		}
	}
}
