/*
 * Sorts hierarchy link records by link group, so that link queries can be built once per group for
 * many records. `ObjectsBatchByGroup.Batch` groups the records by the parameter-group collection
 * cached for each record. Each link group of the main group then collects that batch's records. A
 * group is validated only on first sight: a non-link group throws, and an inactive group is
 * skipped and never enters the map. Because of that, an inactive group is checked again, and
 * skipped again, whenever it appears.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
	internal sealed class LinksBatchByGroup
	{
		private LinksBatchByGroup(Dictionary<ParameterGroup, List<HierarchyLinkData>> linksDataMap)
		{
			LinksDataMap = linksDataMap;
		}

		public Dictionary<ParameterGroup, List<HierarchyLinkData>> LinksDataMap { get; }

		public static LinksBatchByGroup Create(ParameterGroupsGateway groupsGateway, ParameterGroup mainGroup, List<HierarchyLinkData> links, ReferenceDataCache dataCache)
		{
			var mainGroupId = mainGroup.Key.Id;
			var linksDataMap = new Dictionary<ParameterGroup, List<HierarchyLinkData>>();

			ObjectsBatchByGroup.Batch(
				links,
				link => dataCache.ParameterGroups.GetOrAdd(groupsGateway, link),
				(groups, dataList) =>
				{
					foreach (var linkGroup in groups.GetLinks(mainGroupId))
					{
						if (!linksDataMap.TryGetValue(linkGroup, out var current))
						{
							if (linkGroup.GroupType != ParameterGroupType.Link)
								throw new InvalidOperationException("Save links queries build error");

							if (linkGroup.ActivityStatus != GroupActivityStatus.Normal)
								continue;

							current = new List<HierarchyLinkData>();
							linksDataMap.Add(linkGroup, current);
						}

						// A link group shared by several batches accumulates the records of all of
						// them.
						current.AddRange(dataList);
					}
				});

			return new LinksBatchByGroup(linksDataMap);
		}
	}
}
