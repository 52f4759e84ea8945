/*
 * Splits a flat collection linked by key and parent key into ordered hierarchy levels. Objects are
 * grouped by parent key. Groups whose parent key is no object's key become level 1, and each later
 * level takes the groups whose parent key is the key of an object in the level before. Placed
 * groups are removed from the map, and a level that finds no group takes all remaining ones.
 */
namespace SelroLia.DOCs.Common.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class ListToHierarchyLevelsUnwrapper
	{
		/// <summary>
		/// Returns list with ordering:
		/// <para>
		/// <value>
		/// <paramref name="dataObjects"/> with parentKey == default - first level;
		/// </value>
		/// </para>
		/// <para>
		/// <value>
		/// Child of list <paramref name="dataObjects"/> - second level;
		/// </value>
		/// </para>
		/// <para>
		/// <value>
		/// ...;
		/// </value>
		/// </para>
		/// <para>
		/// <value>
		/// ...;
		/// </value>
		/// </para>
		/// <para>
		/// <value>
		///  Leaf elements - last levels
		/// </value>
		/// </para>
		/// </summary>
		public static IEnumerable<IReadOnlyCollection<TObject>> Build<TObject, TKey>(
			IReadOnlyCollection<TObject> dataObjects,
			Func<TObject, TKey> getKey,
			Func<TObject, TKey> getParentKey)
			where TObject : class
			where TKey : struct
		{
			if (dataObjects == null)
			{
				throw new ArgumentNullException(nameof(dataObjects));
			}

			if (getKey == null)
			{
				throw new ArgumentNullException(nameof(getKey));
			}

			if (getParentKey == null)
			{
				throw new ArgumentNullException(nameof(getParentKey));
			}

			// Empty input gives an empty sequence before any callback is invoked.
			if (dataObjects.Count == 0)
			{
				return Array.Empty<IReadOnlyCollection<TObject>>();
			}

			// Maps each parent key to the objects pointing at it, in input order. The level
			// builders remove entries as they place them, so an empty map means every object has a
			// level.
			var parentsMap = new Dictionary<TKey, List<TObject>>();

			foreach (var object_ in dataObjects)
			{
				var parentKey = getParentKey(object_);

				if (!parentsMap.TryGetValue(parentKey, out var chunk))
				{
					chunk = new List<TObject>();
					parentsMap.Add(parentKey, chunk);
				}

				chunk.Add(object_);
			}

			// When every object shares one parent key, the input is returned unchanged as a single
			// level.
			if (parentsMap.Count == 1)
			{
				return new[] { dataObjects };
			}

			var hierarchyLevelsMap = CreateLevelsMapWithRoots<TObject, TKey>(dataObjects, parentsMap, getKey);

			// All groups landed in the roots, so the input is returned as one level, in its own
			// order rather than the grouped order.
			if (parentsMap.Count == 0)
			{
				return new[] { dataObjects };
			}

			var uncheckedLevelsMap = 1;

			// Example: A(key 1, parent 0), B(2, 1), D(4, 1) and C(3, 2) give level 1 [A], since 0
			// is no key. Level 2 is [B, D] from keys {1}, and level 3 is [C] from keys {2, 4}.
			while (parentsMap.Count > 0)
			{
				var objectsMap = GetObjectsMap<TObject, TKey>(hierarchyLevelsMap[uncheckedLevelsMap], getKey);

				uncheckedLevelsMap++;

				var levelObjects = new List<TObject>(objectsMap.Count);
				hierarchyLevelsMap.Add(uncheckedLevelsMap, levelObjects);

				// NOTE: первый заход
				AppendInLevelsMap<TObject, TKey>(levelObjects, parentsMap, objectsMap.Contains);

				// No group hangs under this level, as with keys in a cycle, so all remaining
				// groups go here; this empties the map and ends the loop.
				if (levelObjects.Count == 0)
				{
					AppendAllLevelsMap<TObject, TKey>(levelObjects, parentsMap);
				}
			}

			// Levels are ordered by number; the query is lazy and reads the dictionary only when
			// enumerated.
			var orderedElements = hierarchyLevelsMap
				.OrderBy(p => p.Key)
				.Select(p => p.Value);

			return orderedElements;
		}

		private static Dictionary<int, List<TObject>> CreateLevelsMapWithRoots<TObject, TKey>(
			IReadOnlyCollection<TObject> dataObjects,
			Dictionary<TKey, List<TObject>> parentsMap,
			Func<TObject, TKey> getKey)
			where TObject : class
			where TKey : struct
		{
			var list = new List<TObject>(dataObjects.Count);
			var hierarchyLevelsMap = new Dictionary<int, List<TObject>>
			{
				{ 1, list }
			};

			var objectsMap = GetObjectsMap<TObject, TKey>(dataObjects, getKey);

			// A parent key that is no object's key, such as the default key, marks a root group.
			AppendInLevelsMap<TObject, TKey>(list, parentsMap, key => !objectsMap.Contains(key));

			return hierarchyLevelsMap;
		}

		private static void AppendInLevelsMap<TObject, TKey>(
			List<TObject> levelObjects,
			Dictionary<TKey, List<TObject>> parentsMap,
			Func<TKey, bool> containsObjectInLevel)
			where TObject : class
			where TKey : struct
		{
			var keysForRemove = new List<TKey>();

			foreach (var keyValuePair in parentsMap)
			{
				if (containsObjectInLevel(keyValuePair.Key))
				{
					levelObjects.AddRange(keyValuePair.Value);
					keysForRemove.Add(keyValuePair.Key);
				}
			}

			foreach (var keyForRemove in keysForRemove)
			{
				parentsMap.Remove(keyForRemove);
			}
		}

		private static void AppendAllLevelsMap<TObject, TKey>(
			List<TObject> levelObjects,
			Dictionary<TKey, List<TObject>> parentsMap)
			where TObject : class
			where TKey : struct
		{
			foreach (var keyValuePair in parentsMap)
			{
				levelObjects.AddRange(keyValuePair.Value);
			}

			parentsMap.Clear();
		}

		private static HashSet<TKey> GetObjectsMap<TObject, TKey>(
			IReadOnlyCollection<TObject> dataObjects,
			Func<TObject, TKey> getKey)
			where TObject : class
			where TKey : struct
		{
			var objectsMap = new HashSet<TKey>(dataObjects.Count);

			foreach (var object_ in dataObjects)
			{
				var key = getKey(object_);

				objectsMap.Add(key);
			}

			return objectsMap;
		}
	}
}
