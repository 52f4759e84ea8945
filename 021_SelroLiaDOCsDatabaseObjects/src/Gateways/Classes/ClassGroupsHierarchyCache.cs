using System;
using System.Collections.Generic;
using System.Diagnostics;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Classes
{
	/// <summary>
	/// Предоставляет кэш по вложенности классов и в которые группы данные классы входят
	/// </summary>
	internal static class ClassGroupsHierarchyCache
	{
		/// <summary>
		/// Очищает кэш
		/// </summary>
		public static void ClearClassesCache()
		{
			lock (_syncRoot)
			{
				_classesHierarchy = null;
			}
		}

		private static readonly object _syncRoot = new object();
		private static Dictionary<int, ClassGroups> _classesHierarchy;

		/// <summary>
		/// Обновляет кэш по вложенности по таблицам объектов каждого класса и класса групп
		/// </summary>
		public static void RefreshClassesCache(DatabaseGateway database)
		{
			// Value1 is the class key and Value2 its base class; the column names given map the
			// result onto these properties in order.
			var ints = QueryExecuteExtensions.ExecuteTypedList<Ints>(
				SelectQueryBuilder
					.Create(SystemTables.Classes, database)
					.AddFields(Fields.Classes.PK, Fields.Classes.BaseClassID),
				new[] { nameof(Ints.Value1), nameof(Ints.Value2) },
				false
				);

			var intGuids = QueryExecuteExtensions.ExecuteTypedList<IntGuid>(
				SelectQueryBuilder
					.Create(SystemTables.ClassGroups, database)
					.AddFields(Fields.ClassGroups.ClassID, Fields.ClassGroups.GroupGuid),
				new[] { nameof(IntGuid.Value1), nameof(IntGuid.Value2) },
				false
				);

			var newCache = new Dictionary<int, ClassGroups>();

			// A later row with the same key replaces the earlier entry.
			ints.ForEach(c => { newCache[c.Value1] = new ClassGroups { ParentClassID = c.Value2 }; });
			// A group row whose class is not in the classes table throws KeyNotFoundException
			// here.
			intGuids.ForEach(c => { newCache[c.Value1].GroupGUIDs.Add(c.Value2); });

			// The cache is built outside the lock and swapped in as a whole, so readers never see
			// it half filled.
			lock (_syncRoot)
			{
				_classesHierarchy = newCache;
			}
		}

		/// <summary>
		/// Отдает идентификаторы групп в которые входят классы от которых искались
		/// </summary>
		/// <param name="classesId">Идентификаторы классов кторые являются началом в тмпередрева наследования классов</param>
		/// <returns>Возвращает все группы в которы входят классы из иерархии наследования класса с идентификатором <paramref name="classesId"/></returns>
		public static List<Guid> GetClassGroups(IList<int> classesId, DatabaseGateway database)
		{
			// The lock is held for the whole read, and a refresh triggered here runs inside it;
			// the lock is reentrant, so the nested lock in RefreshClassesCache does not block.
			lock (_syncRoot)
			{
				// An empty cache is reloaded on every call, so a database with no classes is
				// queried each time.
				if (_classesHierarchy == null || _classesHierarchy.Count == 0)
				{
					RefreshClassesCache(database);
				}

				if (_classesHierarchy == null)
				{
					throw new NullReferenceException(nameof(_classesHierarchy));
				}

				var classGroups = new List<Guid>();

				foreach (var classId in classesId)
				{
					var id = classId;
					// A parent id of 0 ends the chain. Example: class 5 with parent 3, and 3 with
					// parent 0, yields the groups of 5 then 3. A cycle in parents would loop
					// forever.
					while (id != 0)
					{
						// Unknown ids stop the walk without an error.
						if (!_classesHierarchy.TryGetValue(id, out var cgData))
						{
							break;
						}

						// Duplicates are kept, both from shared ancestors and across several start
						// classes.
						classGroups.AddRange(cgData.GroupGUIDs);
						id = cgData.ParentClassID;
					}
				}

				return classGroups;
			}
		}

		[DebuggerDisplay("Ints: Value1={Value1}; Value2={Value2}")]
		private class Ints
		{
			public int Value1 { get; private set; }
			public int Value2 { get; private set; }
		}

		[DebuggerDisplay("IntGuid: Value1={Value1}; Value2={Value2}")]
		private class IntGuid
		{
			public int Value1 { get; private set; }
			public Guid Value2 { get; private set; }
		}

		[DebuggerDisplay("ClassGroups: ParentClassID={ParentClassID}; GroupGUIDs count={GroupGUIDs.Count}")]
		private class ClassGroups
		{
			public int ParentClassID { get; set; }
			public List<Guid> GroupGUIDs { get; } = new List<Guid>();
		}
	}
}
