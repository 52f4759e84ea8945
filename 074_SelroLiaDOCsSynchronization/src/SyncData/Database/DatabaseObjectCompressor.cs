/*
 * Shrinks database-backed tables during synchronization so that they keep only the rows reached by
 * the synchronized objects. Prepare builds a nested map from table key to data table to row index
 * to object. For the inverse hierarchy direction it also seeds that map with unused hierarchy
 * objects and everything reachable through their relations. Run takes the map back as its untyped
 * cache, adds the rows of the given sync objects and their related objects, then compresses each
 * table. Each table's "ObjectsMap" tag, keyed by row, is the shared state: compression marks
 * dropped objects not actual and replaces the tag with a map keyed by the new row indices.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Synchronization.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Synchronization.SyncData.Engine;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal static class DatabaseObjectCompressor
	{
		/// <summary>
		/// Подготавливает объект для дальнейшего сжатия.
		/// </summary>
		public static Dictionary<
			string,
			Dictionary<DynamicDataTable, Dictionary<int, DatabaseObject>>>
			Prepare(
				SyncDataProvider dataProvider,
				object dataSource,
				DataProcessingCache cache)
		{
			// Any other kind of source yields an empty map, so a later Run finds no table key and
			// returns at once.
			if (dataSource is not Dictionary<string, List<DynamicDataTable>> dataTables)
			{
				return new();
			}

			var map = new Dictionary<string, Dictionary<DynamicDataTable, Dictionary<int, DatabaseObject>>>(dataTables.Count);

			foreach (var kvp in dataTables)
			{
				var tableName = kvp.Key;
				var dynamicDataTables = kvp.Value;

				var dataTableMap = new Dictionary<DynamicDataTable, Dictionary<int, DatabaseObject>>(dynamicDataTables.Count);

				foreach (var dataTable in dynamicDataTables)
				{
					dataTableMap.Add(dataTable, new Dictionary<int, DatabaseObject>());
				}

				map.Add(tableName, dataTableMap);
			}

			// Seeding with hierarchy objects happens only for the inverse direction, and a null
			// cache skips it entirely.
			var dataHierarchyInfo = cache?.DataReferenceInfo.DataHierarchyInfo;

			if (dataHierarchyInfo != null
				&& dataHierarchyInfo.Direction == SyncDataHierarchyDirection.Inverse)
			{
				var idContainer = cache.HierarchyLinksIdContainer;
				var map2 = idContainer?.GetUnusedMap(cache.Objects);

				if (map2 != null)
				{
					// Seeded objects are keyed by the rule guid string of this reference, not by a
					// table name taken from the source.
					var dataReferenceGuid = cache.DataReferenceInfo.RuleGuid.ToString();

					foreach (var kvp in map2.GetInnerPairs())
					{
						var list = kvp.Value;

						foreach (var item in list)
						{
							if (item is not DatabaseObject databaseObject
								|| databaseObject.IsNotActual)
							{
								continue;
							}

							Append(databaseObject, dataReferenceGuid, cache.DataReferenceInfo, map);
						}
					}
				}
			}

			return map;
		}

		/// <summary>
		/// Records the object under its table and row, then recurses through each relation whose
		/// key parses as a rule guid known to this reference or its hierarchy and has a cached
		/// slave reference. Related objects are keyed by the slave's rule guid string. The early
		/// return on an already recorded row stops endless recursion when objects refer to each
		/// other.
		/// </summary>
		private static void Append(
			DatabaseObject databaseObject,
			string tableName,
			SyncDataReferenceInfo dataReferenceInfo,
			Dictionary<string, Dictionary<DynamicDataTable, Dictionary<int, DatabaseObject>>> map)
		{
			var dataTable = databaseObject.DataTable;

			if (!map.TryGetValue(tableName, out var dataTableMap))
			{
				map.Add(tableName, dataTableMap = new Dictionary<DynamicDataTable, Dictionary<int, DatabaseObject>>());
			}

			if (!dataTableMap.TryGetValue(dataTable, out var databaseObjectMap))
			{
				dataTableMap.Add(dataTable, databaseObjectMap = new Dictionary<int, DatabaseObject>());
			}

			if (databaseObjectMap.ContainsKey(databaseObject.Row))
			{
				return;
			}

			databaseObjectMap.Add(databaseObject.Row, databaseObject);

			var relations = databaseObject.GetContainer().GetRelations();

			if (relations == null)
			{
				return;
			}

			foreach (var kvp in relations)
			{
				if (Guid.TryParse(kvp.Key, out var ruleGuid)
					&& (dataReferenceInfo.FindDataRelationInfoByRule(ruleGuid)
						?? dataReferenceInfo.DataHierarchyInfo?.FindDataRelationInfoByRule(ruleGuid))
						is { } dataRelationInfo
					&& dataRelationInfo.GetCachedSlaveDataReferenceInfo() is { } slaveDataReferenceInfo)
				{
					var tableName2 = slaveDataReferenceInfo.RuleGuid.ToString();

					foreach (var value in kvp.Value)
					{
						if (value.IsNotActual)
						{
							continue;
						}

						Append(value, tableName2, slaveDataReferenceInfo, map);
					}
				}
			}
		}

		public static void Run(
			SyncDataReference dataReference,
			List<SyncDataObject> dataObjects,
			object cache)
		{
			var tableName = dataReference.DataReferenceInfo.RuleGuid.ToString();

			// The cache must be the map built by Prepare, because any other object makes the cast
			// throw.
			if (!((Dictionary<string, Dictionary<DynamicDataTable, Dictionary<int, DatabaseObject>>>)cache).TryGetValue(tableName, out var dataTableMap))
			{
				return;
			}

			foreach (var dataMaster in dataObjects)
			{
				// Hierarchy links are added only when the master itself is an actual database
				// object.
				if (Append(dataMaster, tableName, dataTableMap))
				{
					var hierarchyLinks = dataMaster.GetInternalHierarchyLinks();

					if (!hierarchyLinks.IsNullOrEmpty())
					{
						foreach (var dataOptional in hierarchyLinks)
						{
							Append(dataOptional, tableName, dataTableMap);
						}
					}
				}
			}

			// A table with no kept rows loses all its objects, and a table whose rows are all kept
			// is left as it is.
			foreach (var kvp in dataTableMap)
			{
				var dataTable = kvp.Key;
				var databaseObjectMap = kvp.Value;

				if (databaseObjectMap.Count == 0)
				{
					Compress(dataTable);
				}
				else
				if (databaseObjectMap.Count < dataTable.RowCount)
				{
					Compress(dataTable, databaseObjectMap);
				}
			}
		}

		private static bool Append(
			SyncDataBaseObject dataMaster,
			string tableName,
			Dictionary<DynamicDataTable, Dictionary<int, DatabaseObject>> dataTableMap)
		{
			if (dataMaster.SourceObject is not DatabaseObject databaseObject
				|| databaseObject.IsNotActual)
			{
				return false;
			}

			Append(databaseObject, tableName, dataTableMap);

			return true;
		}

		/// <summary>
		/// Unlike the overload used by Prepare, this one stays within a single table. It returns
		/// false for an object whose table name differs, and that false ends the walk over the
		/// current relation list, so the loop moves on to the next list. A row that is already
		/// recorded counts as success without recursing again.
		/// </summary>
		private static bool Append(
			DatabaseObject databaseObject,
			string tableName,
			Dictionary<DynamicDataTable, Dictionary<int, DatabaseObject>> dataTableMap)
		{
			var dataTable = databaseObject.DataTable;

			if (dataTable.Name != tableName)
			{
				return false;
			}

			if (!dataTableMap.TryGetValue(dataTable, out var databaseObjectMap))
			{
				dataTableMap.Add(dataTable, databaseObjectMap = new Dictionary<int, DatabaseObject>());
			}

			if (databaseObjectMap.ContainsKey(databaseObject.Row))
			{
				return true;
			}

			databaseObjectMap.Add(databaseObject.Row, databaseObject);

			var relations = databaseObject.GetContainer().GetRelations();

			if (relations == null)
			{
				return true;
			}

			foreach (var relatedObjects in relations.Values)
			{
				foreach (var relatedObject in relatedObjects)
				{
					if (relatedObject.IsNotActual)
					{
						continue;
					}

					if (!Append(relatedObject, tableName, dataTableMap))
					{
						break;
					}
				}
			}

			return true;
		}

		private static void Compress(DynamicDataTable dataTable, Dictionary<int, DatabaseObject> databaseObjectMap)
		{
			// Kept rows get new indices in ascending order of their old ones. For example, with
			// four rows and rows 1 and 3 kept, row 1 becomes 0 and row 3 becomes 1.
			var sorted = databaseObjectMap.Keys.ToList();
			sorted.Sort();

			var map = (Dictionary<int, DatabaseObject>)((Dictionary<string, object>)dataTable.Tags)["ObjectsMap"];
			var map2 = new Dictionary<int, DatabaseObject>(sorted.Capacity);

			for (int i = 0; i < sorted.Count; i++)
			{
				var row = sorted[i];
				var databaseObject = databaseObjectMap[row];

				databaseObject.GetContainer().ChangeRow(i);

				map2.Add(i, databaseObject);
			}

			dataTable.BeginChanges();

			// Old indices are still used here. Rows missing from the kept set are rejected from
			// the last one down, and their objects, looked up in the old ObjectsMap, are marked
			// not actual. In the example, row 2 and then row 0 are rejected.
			for (int i = dataTable.RowCount - 1; i >= 0; i--)
			{
				if (!databaseObjectMap.ContainsKey(i))
				{
					dataTable.RejectRow(i);

					var databaseObject = map[i];
					databaseObject.ChangeContainer(DatabaseContainerObject.NotActual);
				}
			}

			dataTable.EndChanges();

			// After compaction, the tag is swapped for the map keyed by the new indices, so
			// lookups by row match the renumbered rows.
			dataTable.Compress();

			((Dictionary<string, object>)dataTable.Tags)["ObjectsMap"] = map2;
		}

		/// <summary>
		/// Only the objects are detached and the tag map emptied; the table's own rows are not
		/// touched here.
		/// </summary>
		private static void Compress(DynamicDataTable dataTable)
		{
			var map = (Dictionary<int, DatabaseObject>)((Dictionary<string, object>)dataTable.Tags)["ObjectsMap"];

			foreach (var kvp in map)
			{
				var databaseObject = kvp.Value;

				databaseObject.ChangeContainer(DatabaseContainerObject.NotActual);
			}

			map.Clear();
		}
	}
}
