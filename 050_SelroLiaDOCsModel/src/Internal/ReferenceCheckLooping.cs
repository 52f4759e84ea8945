/*
 * Finds which complex hierarchy links would form loops by asking the server, with a synchronous
 * and an asynchronous entry point. Both copy the input and let Prepare drop unusable links and
 * group the rest by reference id. They then send one server check per group and let Update turn
 * the returned Guids back into the caller's link objects. The connection is taken from the first
 * prepared link, and every group is sent over it.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal
{
	internal static class ReferenceCheckLooping
	{
		public static List<ComplexHierarchyLink> CheckLooping(IEnumerable<ComplexHierarchyLink>? hierarchyLinks)
		{
			var hierarchyLinksCollection = hierarchyLinks?.TakeReadOnlyCollection();
			var result = new List<ComplexHierarchyLink>();

			if (hierarchyLinksCollection.IsNullOrEmptyReadOnlyCollection())
			{
				return result;
			}

			var (map, referenceToData) = Prepare(hierarchyLinksCollection!);
			// This is empty when every link was null or had a zero parent or child id; then no
			// server call is made and an empty list is returned.
			if (referenceToData.Count > 0)
			{
				// The map is never empty here, because Prepare fills it together with the group
				// dictionary.
				var connection = map.Values.First().Reference.Connection;
				foreach (var curRefToData in referenceToData)
				{
					var refId = curRefToData.Key;
					var links = curRefToData.Value;

					var hierarchyLinkWithLooping = connection.Server.CheckLoopingComplexHierarchyLinks(refId, links);
					Update(hierarchyLinkWithLooping, map, result);
				}
			}
			return result;
		}

		public static async ValueTask<List<ComplexHierarchyLink>> CheckLoopingAsync(IEnumerable<ComplexHierarchyLink>? hierarchyLinks, CancellationToken token)
		{
			var hierarchyLinksCollection = hierarchyLinks?.TakeReadOnlyCollection();
			var result = new List<ComplexHierarchyLink>();

			if (hierarchyLinksCollection.IsNullOrEmptyReadOnlyCollection())
			{
				return result;
			}

			var (map, referenceToData) = Prepare(hierarchyLinksCollection!);
			if (referenceToData.Count > 0)
			{
				var connection = map.Values.First().Reference.Connection;

				foreach (var curRefToData in referenceToData)
				{
					var refId = curRefToData.Key;
					var links = curRefToData.Value;

					// ConfigureAwait(false) avoids resuming on the caller's synchronization
					// context between the per-group calls.
					var hierarchyLinkWithLooping = await connection.Server.CheckLoopingComplexHierarchyLinksAsync(refId, links, token).ConfigureAwait(false);

					Update(hierarchyLinkWithLooping, map, result);
				}
			}

			return result;
		}

		private static (Dictionary<Guid, ComplexHierarchyLink> Map, Dictionary<int, List<CheckHierarchyLinkData>> ReferenceToDataMap) Prepare(IReadOnlyCollection<ComplexHierarchyLink> hierarchyLinksCollection)
		{
			var map = new Dictionary<Guid, ComplexHierarchyLink>(hierarchyLinksCollection.Count);
			var referenceToDataMap = new Dictionary<int, List<CheckHierarchyLinkData>>();

			// Distinct uses the link type's own equality, so equal links are sent only once within
			// a group.
			foreach (var curHierarchyLink in hierarchyLinksCollection.Distinct())
			{
				if (curHierarchyLink is null || curHierarchyLink.ChildObjectId == 0 || curHierarchyLink.ParentObjectId == 0)
				{
					continue;
				}
				var curHierarchyLinkData = new CheckHierarchyLinkData
				{
					Guid = curHierarchyLink.Guid,
					ParentId = curHierarchyLink.ParentObjectId,
					ChildId = curHierarchyLink.ChildObjectId
				};

				var referenceId = curHierarchyLink.Reference.Id;
				if (!referenceToDataMap.TryGetValue(referenceId, out var curReferenceToDataList))
				{
					// The full input count is used as capacity because it is an upper bound for
					// any single group.
					curReferenceToDataList = new List<CheckHierarchyLinkData>(hierarchyLinksCollection.Count);
					referenceToDataMap.Add(referenceId, curReferenceToDataList);
				}
				curReferenceToDataList.Add(curHierarchyLinkData);

				// If two kept links share a Guid, the later one replaces the earlier in the map,
				// while both stay in the group's data list.
				map[curHierarchyLink.Guid] = curHierarchyLink;
			}

			return (map, referenceToDataMap);
		}

		private static void Update(List<Guid> hierarchyLinkWithLooping, Dictionary<Guid, ComplexHierarchyLink> map, List<ComplexHierarchyLink> result)
		{
			foreach (var curLink in hierarchyLinkWithLooping)
			{
				// Guids the server returns that are not in the map are skipped, and results keep
				// the server's order within each group.
				if (map.TryGetValue(curLink, out var hierarchyLink))
				{
					result.Add(hierarchyLink);
				}
			}
		}
	}
}
