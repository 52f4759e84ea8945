/*
 * Groups TempDataObject items by the parameter groups linked to a main group, into three maps:
 * one-to-one tables, links and one-to-many tables. The context-based Create asks the cache for
 * each object's ParameterGroupCollection. It then batches objects that share a collection, so each
 * collection's tables are visited once per batch. The other Create overloads do the same for a
 * single object or a fixed list with a given collection. A link is kept only if its activity
 * status is Normal, and a group returned as a link whose type is not Link throws.
 * BuildReferenceQueries hands the maps to writers in this order: one-to-one, one-to-many, links,
 * then characteristics usage.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using System;
	using System.Collections.Generic;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.DatabaseObjects.Cache.References;

	internal sealed class ObjectsBatchByGroup
	{
		private ObjectsBatchByGroup(
			Dictionary<ParameterGroup, List<TempDataObject>> oneToOneTablesDataMap,
			Dictionary<ParameterGroup, List<TempDataObject>> linksDataMap,
			Dictionary<ParameterGroup, List<TempDataObject>> oneToManyTablesDataMap)
		{
			this.OneToOneTablesDataMap = oneToOneTablesDataMap;
			this.LinksDataMap = linksDataMap;
			this.OneToManyTablesDataMap = oneToManyTablesDataMap;
		}

		public Dictionary<ParameterGroup, List<TempDataObject>> OneToOneTablesDataMap { get; }

		public Dictionary<ParameterGroup, List<TempDataObject>> LinksDataMap { get; }

		public Dictionary<ParameterGroup, List<TempDataObject>> OneToManyTablesDataMap { get; }

		public static ObjectsBatchByGroup Create(
			BuildersContext context,
			IEnumerable<TempDataObject> dataList)
		{
			int mainGroupId = context.ParameterGroup.Key.Id;
			var oneToOneTablesDataMap = new Dictionary<ParameterGroup, List<TempDataObject>>();
			var linksDataMap = new Dictionary<ParameterGroup, List<TempDataObject>>();
			var oneToManyTablesDataMap = new Dictionary<ParameterGroup, List<TempDataObject>>();

			Batch(dataList,
				data => context.DataCache.ParameterGroups.GetOrAdd(context.ParameterGroupsGateway, data.DataObject),
				(groups, groupsDataList) =>
				{
					foreach (var linkedOneToOneTable in groups.GetOneToOneTables(mainGroupId))
					{
						if (!oneToOneTablesDataMap.TryGetValue(linkedOneToOneTable, out List<TempDataObject> dataObjects))
						{
							dataObjects = new List<TempDataObject>();
							oneToOneTablesDataMap.Add(linkedOneToOneTable, dataObjects);
						}
						// AddRange appends a whole batch, so a table reached from several
						// collections collects the objects of every such batch.
						dataObjects.AddRange(groupsDataList);
					}

					foreach (var linkGroup in groups.GetLinks(mainGroupId))
					{
						if (!linksDataMap.TryGetValue(linkGroup, out List<TempDataObject> dataObjects))
						{
							// The status is checked only when a link is not yet in the map, and
							// inactive links are never added. A later batch therefore checks the
							// same link again and skips it again.
							if (!CheckLinkActivityStatus(linkGroup))
								continue;

							dataObjects = new List<TempDataObject>();
							linksDataMap.Add(linkGroup, dataObjects);
						}
						dataObjects.AddRange(groupsDataList);
					}

					foreach (var linkedOneToManyTable in groups.GetOneToManyTables(mainGroupId))
					{
						if (!oneToManyTablesDataMap.TryGetValue(linkedOneToManyTable, out List<TempDataObject> dataObjects))
						{
							dataObjects = new List<TempDataObject>();
							oneToManyTablesDataMap.Add(linkedOneToManyTable, dataObjects);
						}
						dataObjects.AddRange(groupsDataList);
					}
				});

			return new ObjectsBatchByGroup(oneToOneTablesDataMap, linksDataMap, oneToManyTablesDataMap);
		}

		/// <summary>
		/// This overload wraps the generic Batch, using the cache lookup as the way to get each
		/// item's collection.
		/// </summary>
		public static void Batch(
			ParameterGroupsGateway groupsGateway,
			IEnumerable<TempDataObject> dataList,
			ReferenceDataCache dataCache,
			Action<ParameterGroupCollection, List<TempDataObject>> processDataFunc)
		{
			Batch(
				dataList,
				data => dataCache.ParameterGroups.GetOrAdd(groupsGateway, data.DataObject),
				processDataFunc);
		}

		internal static void Batch<T>(
			IEnumerable<T> dataList,
			Func<T, ParameterGroupCollection> getGroups,
			Action<ParameterGroupCollection, List<T>> processDataFunc)
		{
			// Batches are keyed by the collection's hash code. Collections with equal hash codes
			// share a batch, and the first collection stored for a key is the one passed to the
			// callback.
			var groupsMap = new Dictionary<int, ParameterGroupCollection>();
			var dataMap = new Dictionary<int, List<T>>();
			foreach (var data in dataList)
			{
				var groups = getGroups(data);
				int groupsKey = groups.GetHashCode();
				if (!groupsMap.ContainsKey(groupsKey))
				{
					groupsMap.Add(groupsKey, groups);
				}
				if (!dataMap.TryGetValue(groupsKey, out var groupsDataList))
				{
					groupsDataList = new List<T>();
					dataMap.Add(groupsKey, groupsDataList);
				}
				groupsDataList.Add(data);
			}

			// The callback runs once per batch, with every item of that batch in input order.
			foreach (var keyValuePair in dataMap)
			{
				var groups = groupsMap[keyValuePair.Key];
				var groupsDataList = keyValuePair.Value;
				processDataFunc(groups, groupsDataList);
			}
		}

		public static ObjectsBatchByGroup Create(
			ParameterGroup mainGroup,
			TempDataObject data,
			ParameterGroupCollection groups)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));
			if (groups == null)
				throw new ArgumentNullException(nameof(groups));

			int mainGroupId = mainGroup.Key.Id;
			var oneToOneTablesDataMap = new Dictionary<ParameterGroup, List<TempDataObject>>();
			var linksDataMap = new Dictionary<ParameterGroup, List<TempDataObject>>();
			var oneToManyTablesDataMap = new Dictionary<ParameterGroup, List<TempDataObject>>();

			foreach (var linkedOneToOneTable in groups.GetOneToOneTables(mainGroupId))
			{
				// The single object gets its own one-element list for each table or link.
				var dataObjects = new List<TempDataObject> { data };
				oneToOneTablesDataMap.Add(linkedOneToOneTable, dataObjects);
			}

			foreach (var linkGroup in groups.GetLinks(mainGroupId))
			{
				if (CheckLinkActivityStatus(linkGroup))
				{
					var dataObjects = new List<TempDataObject> { data };
					linksDataMap.Add(linkGroup, dataObjects);
				}
			}

			foreach (var linkedOneToManyTable in groups.GetOneToManyTables(mainGroupId))
			{
				var dataObjects = new List<TempDataObject> { data };
				oneToManyTablesDataMap.Add(linkedOneToManyTable, dataObjects);
			}

			return new ObjectsBatchByGroup(oneToOneTablesDataMap, linksDataMap, oneToManyTablesDataMap);
		}

		public static ObjectsBatchByGroup Create(
			ParameterGroup mainGroup,
			ICollection<TempDataObject> dataList,
			ParameterGroupCollection groups)
		{
			if (dataList == null)
				throw new ArgumentNullException(nameof(dataList));
			if (groups == null)
				throw new ArgumentNullException(nameof(groups));

			int mainGroupId = mainGroup.Key.Id;
			var oneToOneTablesDataMap = new Dictionary<ParameterGroup, List<TempDataObject>>();
			var linksDataMap = new Dictionary<ParameterGroup, List<TempDataObject>>();
			var oneToManyTablesDataMap = new Dictionary<ParameterGroup, List<TempDataObject>>();

			// An empty list returns three empty maps without consulting the groups.
			if (dataList.Count > 0)
			{
				foreach (var linkedOneToOneTable in groups.GetOneToOneTables(mainGroupId))
				{
					// Each group gets a separate copy of the list, so changing one map's list does
					// not affect the others or the caller's collection.
					var dataObjects = new List<TempDataObject>(dataList);
					oneToOneTablesDataMap.Add(linkedOneToOneTable, dataObjects);
				}

				foreach (var linkGroup in groups.GetLinks(mainGroupId))
				{
					if (CheckLinkActivityStatus(linkGroup))
					{
						var dataObjects = new List<TempDataObject>(dataList);
						linksDataMap.Add(linkGroup, dataObjects);
					}
				}

				foreach (var linkedOneToManyTable in groups.GetOneToManyTables(mainGroupId))
				{
					var dataObjects = new List<TempDataObject>(dataList);
					oneToManyTablesDataMap.Add(linkedOneToManyTable, dataObjects);
				}
			}
			return new ObjectsBatchByGroup(oneToOneTablesDataMap, linksDataMap, oneToManyTablesDataMap);
		}

		/// <summary>
		/// Throws when the group is not a link type, and returns true only for the Normal activity
		/// status.
		/// </summary>
		private static bool CheckLinkActivityStatus(ParameterGroup linkGroup)
		{
			if (linkGroup.GroupType != ParameterGroupType.Link)
				throw new InvalidOperationException("Save links queries build error");

			return linkGroup.ActivityStatus == GroupActivityStatus.Normal;
		}

		public void BuildReferenceQueries(BatchBuildersContext context, bool adding)
		{
            OneToOneTableWriter.Update(context, adding, this.OneToOneTablesDataMap);
			OneToManyTablesWriter.Update(context, adding, this.OneToManyTablesDataMap);
			// The main group id for the links builder is taken from the context's ParameterGroup,
			// not from a stored field.
			UpdateLinksQueryBuilder.Build(context, adding, context.ParameterGroup.Key.Id, LinksDataMap);
	        // Characteristics usage is built from the links map only.
	        Characteristics.UpdateCharacteristicsUsageQueryBuilder.Build(context, this.LinksDataMap);
        }
    }
}
