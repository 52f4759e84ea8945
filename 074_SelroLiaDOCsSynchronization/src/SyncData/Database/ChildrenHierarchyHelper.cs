/*
 * Splits the ids in a set of two-column master/child link tables into packets of ids, so that
 * parents come before their descendants and groups of siblings tend to stay in one packet. The
 * public entry point turns a runtime key type into a call to the generic worker. The worker first
 * builds a map from each master id to its child ids and a weight for ids with several rows, then
 * links children to their own entries. It then walks the hierarchy level by level from the roots,
 * and a shared set of placed ids keeps each id in one packet only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal static class ChildrenHierarchyHelper
	{
		/// <summary>
		/// Cached reflection handle for the generic worker, filled on the first call and reused
		/// afterwards.
		/// </summary>
		private static MethodInfo _buildPartsMethod;

		public static List<List<object>> BuildParts(
			DynamicDataSet dataSet,
			int packetSize,
			Type keyType)
		{
			// The NonPublic flag makes the lookup match only the private generic overload, so the
			// public method cannot find itself.
			_buildPartsMethod ??= typeof(ChildrenHierarchyHelper).GetMethod(nameof(BuildParts), BindingFlags.Static | BindingFlags.NonPublic);

			return (List<List<object>>)_buildPartsMethod
				.MakeGenericMethod(keyType)
				.Invoke(null, new object[] { dataSet, packetSize });
		}

		private static List<List<object>> BuildParts<TKey>(
			DynamicDataSet dataSet,
			int packetSize)
		{
			// Both steps must run before packing, because root detection depends on the HasParents
			// flags that FillChildren sets.
			var (map, weight) = BuildChildrenMap<TKey>(dataSet);
			FillChildren(map);

			var objectCount = dataSet.Tables.Sum(t => t.RowCount);
			// The packet count from the total row count is only an initial capacity, and the final
			// list can be longer or shorter.
			var intervals = new List<List<object>>(SearchHelper.GetPacketCount(objectCount, packetSize));

			var checkedIds = new HashSet<TKey>(objectCount);

			// The roots fill the first packets, and the returned child groups seed the
			// level-by-level walk that continues in the same open packet.
			var currentLevels = FillRootLevel(map, weight, intervals, out var interval, out var intervalWeight, packetSize, checkedIds);
			FillChildrenLevel(currentLevels, weight, intervals, ref interval, ref intervalWeight, packetSize, checkedIds);

			// The last packet is still open after the walk, so it is stored here if it holds any
			// ids.
			if (interval.Count > 0)
			{
				intervals.Add(interval);
			}

			return intervals;
		}

		private static (
			Dictionary<TKey, ObjectData<TKey>> map,
			Dictionary<TKey, int> weight) BuildChildrenMap<TKey>(DynamicDataSet dataSet)
		{
			var map = new Dictionary<TKey, ObjectData<TKey>>();
			var weight = new Dictionary<TKey, int>();

			foreach (var table in dataSet.Tables)
			{
				// Every table must have exactly two columns: column 0 holds the master id and
				// column 1 the child id, and both must be typed with the key type.
				if (table?.Columns == null
					|| table.Columns.Count != 2)
				{
					throw new InvalidOperationException("table");
				}

				var columnMaster = (DynamicDataColumn<TKey>)table.Columns[0];
				var columnSlave = (DynamicDataColumn<TKey>)table.Columns[1];

				for (int i = 0; i < table.RowCount; i++)
				{
					var id = columnMaster.GetValue(ref i);
					var idObject = columnSlave.GetValue(ref i);

					// The first row of a master creates its entry without a weight, and each
					// further row adds one, so an id with 3 rows gets weight 2.
					if (!map.TryGetValue(id, out var objectData))
					{
						map.Add(id, objectData = new ObjectData<TKey>());
					}
					else
					{
						if (weight.TryGetValue(id, out var objectWeight))
						{
							weight[id] = ++objectWeight;
						}
						else
						{
							weight.Add(id, 1);
						}
					}

					// A repeated master/child pair is stored once but still counts toward the
					// weight; the null value is replaced later if the child is also a master.
					if (!objectData.Children.ContainsKey(idObject))
					{
						objectData.Children.Add(idObject, null);
					}
				}
			}

			return (map, weight);
		}

		private static void FillChildren<TKey>(Dictionary<TKey, ObjectData<TKey>> map)
		{
			foreach (var kvp in map)
			{
				var objectData = kvp.Value;
				var children = objectData.Children;

				// The keys are copied to a list so the values can be replaced while the loop runs;
				// a child that never appears as a master keeps a null value.
				foreach (var child in children.Keys.ToList())
				{
					if (map.TryGetValue(child, out var childData))
					{
						childData.HasParents = true;
						children[child] = childData;
					}
				}
			}
		}

		private static List<Dictionary<TKey, ObjectData<TKey>>> FillRootLevel<TKey>(
			Dictionary<TKey, ObjectData<TKey>> map,
			Dictionary<TKey, int> weight,
			List<List<object>> intervals,
			out List<object> interval,
			out int intervalWeight,
			int packetSize,
			HashSet<TKey> checkedIds)
		{
			interval = new List<object>(packetSize);
			intervalWeight = 0;

			var nextLevel = new List<Dictionary<TKey, ObjectData<TKey>>>();

			foreach (var kvp in map)
			{
				var objectData = kvp.Value;

				if (objectData.HasParents)
				{
					continue;
				}

				var key = kvp.Key;
				// Only ids with no parent are roots; an id listed as its own child is marked as
				// having a parent and is never a root.
				AddToInterval(key, interval, ref intervalWeight, weight);

				checkedIds.Add(key);

				if (objectData.Children.Count > 0)
				{
					nextLevel.Add(objectData.Children);
				}

				// Each id adds 1 plus its weight, so with packetSize 3 a root of weight 2 reaches
				// 3 and closes the packet by itself.
				if (intervalWeight >= packetSize)
				{
					ChangeInterval(intervals, ref interval, ref intervalWeight, packetSize);
				}
			}

			return nextLevel;
		}

		private static void FillChildrenLevel<TKey>(
			List<Dictionary<TKey, ObjectData<TKey>>> currentLevels,
			Dictionary<TKey, int> weight,
			List<List<object>> intervals,
			ref List<object> interval,
			ref int intervalWeight,
			int packetSize,
			HashSet<TKey> checkedIds)
		{
			var nextLevel = new List<Dictionary<TKey, ObjectData<TKey>>>();

			foreach (var level in currentLevels)
			{
				// A whole sibling group goes into a fresh packet when it would reach the limit,
				// and the group is never split, so a packet can grow past packetSize.
				if (intervalWeight + level.Count >= packetSize)
				{
					ChangeInterval(intervals, ref interval, ref intervalWeight, packetSize);
				}

				bool appendNextLevel = false;

				var nextLevelItems = new List<Dictionary<TKey, ObjectData<TKey>>>(level.Count);

				foreach (var kvp in level)
				{
					var objectData = kvp.Value;

					// A null value is a child that has no rows of its own as a master, so it is
					// never placed in a packet.
					if (objectData == null)
					{
						continue;
					}

					var key = kvp.Key;

					// Add returns false for an id already placed through another parent, so shared
					// children and cycles are placed once.
					if (checkedIds.Add(key))
					{
						appendNextLevel = true;
						AddToInterval(key, interval, ref intervalWeight, weight);
					}

					if (objectData.Children.Count > 0)
					{
						nextLevelItems.Add(objectData.Children);
					}
				}

				// Grandchildren are queued only when the group placed at least one new id, which
				// stops endless recursion on cycles.
				if (appendNextLevel)
				{
					nextLevel.AddRange(nextLevelItems);
				}
			}

			// Each recursive call handles one deeper level of the hierarchy, so the call depth
			// equals the depth of the hierarchy.
			if (nextLevel.Count > 0)
			{
				FillChildrenLevel(nextLevel, weight, intervals, ref interval, ref intervalWeight, packetSize, checkedIds);
			}
		}

		private static void AddToInterval<TKey>(
			TKey id,
			List<object> interval,
			ref int intervalWeight,
			Dictionary<TKey, int> weight)
		{
			interval.Add(id);
			// The id itself counts as 1 and each extra row of it adds 1 more.
			intervalWeight++;

			if (weight.TryGetValue(id, out var objectWeight))
			{
				intervalWeight += objectWeight;
			}
		}

		private static void ChangeInterval(
			List<List<object>> intervals,
			ref List<object> interval,
			ref int intervalWeight,
			int packetSize)
		{
			intervals.Add(interval);
			interval = new List<object>(packetSize);
			intervalWeight = 0;
		}

		/// <summary>
		/// Per-master node: HasParents is set when the id appears as some other master's child, and
		/// Children maps each child id to its own node or to null.
		/// </summary>
		private sealed class ObjectData<TKey>
		{
			public bool HasParents
			{ get; set; }
			public Dictionary<TKey, ObjectData<TKey>> Children { get; } = new Dictionary<TKey, ObjectData<TKey>>();

			public override string ToString() => $"HasParents: {HasParents} Children: {Children.Count}";
		}
	}
}
