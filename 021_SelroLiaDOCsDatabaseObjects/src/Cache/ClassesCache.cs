/*
 * Keeps class descriptions in process memory, keyed by integer id, with a second map from Guid to
 * id, both guarded by LockGroups. Lookups read under the read lock and, on a miss, load all
 * reference classes from the database outside the lock, pick the one match and store it through
 * Add under the write lock. Add stores clones and GetOrAdd returns clones, so callers get copies
 * rather than the stored instances. RefreshClassesCache and Clear empty both maps, and Remove
 * drops one class from both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class ClassesCache
	{
		#region Private Fields

		private static readonly Logger _logger = NLogHelper.Log;

		/// <summary>
		/// Both maps change together under the write lock; the Guid map points into _classes by id,
		/// so a Guid lookup also needs the id entry.
		/// </summary>
		private static readonly Dictionary<Int32, ClassObject> _classes = new Dictionary<int, ClassObject>(1024);
		private static readonly Dictionary<Guid, Int32> _guidToIdClassesMap = new Dictionary<Guid, int>(1024);

		/// <summary>
		/// Блокировка операций с кэшем классов.
		/// </summary>
		public static ReaderWriterLockSlim LockGroups { get; } = new ReaderWriterLockSlim();

		#endregion

		/// <summary>
		/// Добавление способа группировки в кэш.
		/// </summary>
		public static void Add(ClassObject classObject)
		{
			using (var _ = new WriteLockSlimHelper(LockGroups, 60000))
			{
				// An id already present is replaced; a clone is stored so the caller's object and
				// the cached one are separate.
				_classes[classObject.Key.Id] = classObject.Clone();

				UpdateGuidToIdClassesMap(classObject);
			}
		}

		/// <summary>
		/// Runs under the write lock held by its callers; Guid.Empty is never mapped, so such
		/// classes are found only by id.
		/// </summary>
		private static void UpdateGuidToIdClassesMap(ClassObject classObject)
		{
			if (classObject.Key.Guid != Guid.Empty)
			{
				_guidToIdClassesMap[classObject.Key.Guid] = classObject.Key.Id;
			}
		}

		/// <summary>
		/// Добавление способов группировки в кэш.
		/// </summary>
		/// <param name="classObjects">Способ группировки.</param>
		public static void Add(IReadOnlyCollection<ClassObject> classObjects)
		{
			using (var _ = new WriteLockSlimHelper(LockGroups, 60000))
			{
				foreach (ClassObject classObject in classObjects)
				{
					_classes[classObject.Key.Id] = classObject.Clone();

					UpdateGuidToIdClassesMap(classObject);
				}
			}
		}

		/// <summary>
		/// Получение способа группировки из кэша.
		/// </summary>
		/// <param name="id">Идентификатор способа группировки.</param>
		public static ClassObject GetOrAdd(Int32 id)
		{
			var classObject = GetOrAddCore(id);

			return classObject?.Clone();
		}

		private static ClassObject GetOrAddCore(Int32 id)
		{
			ClassObject classObject;

			using (var _ = new ReadLockSlimHelper(LockGroups, 60000))
			{
				// Returns the stored instance; the public GetOrAdd clones it, while GetGroupId
				// reads only GroupId.
				if (_classes.TryGetValue(id, out classObject))
				{
					return classObject;
				}
			}

			// The database is queried after the read lock is released; Add takes the write lock on
			// its own.
			classObject = GetClassDescriptionFromDb(id);

			if (classObject == null)
			{
				_logger.Warn($"The requested class was not found in the database. Class id={id}");
				return null;
			}

			Add(classObject);

			return classObject;
		}

		/// <summary>
		/// Получение способа группировки из кэша.
		/// </summary>
		/// <param name="classGuid">Guid-идентификатор класса.</param>
		public static ClassObject GetOrAdd(Guid classGuid)
		{
			var classObject = GetOrAddCore(classGuid);

			return classObject?.Clone();
		}

		private static ClassObject GetOrAddCore(Guid classGuid)
		{
			ClassObject classObject;

			using (var _ = new ReadLockSlimHelper(LockGroups, 60000))
			{
				// A Guid lookup needs both the Guid-to-id entry and the id entry; missing either
				// falls through to the database.
				if (_guidToIdClassesMap.TryGetValue(classGuid, out var classId)
					&& _classes.TryGetValue(classId, out classObject))
				{
					return classObject;
				}
			}

			classObject = GetClassDescriptionFromDb(classGuid);

			if (classObject == null)
			{
				_logger.Warn($"The requested class was not found in the database. Class guid={classGuid}");
				return null;
			}

			Add(classObject);

			return classObject;
		}

		public static Int32 GetGroupId(Int32 id)
		{
			var classObject = GetOrAddCore(id);

			// 0 means the class was found neither in the cache nor in the database.
			return classObject?.GroupId ?? 0;
		}

		public static Int32 GetGroupId(Guid guid)
		{
			var classObject = GetOrAddCore(guid);

			return classObject?.GroupId ?? 0;
		}

		public static Int32 GetGroupId(GuidKey key)
		{
			// A positive Id takes precedence; with Id zero or negative, the Guid is used.
			if (key.Id > 0)
			{
				return GetGroupId(key.Id);
			}

			return GetGroupId(key.Guid);
		}

		/// <summary>
		/// Получение способа группировки из БД обращением по идентификатору.
		/// </summary>
		/// <param name="id">Идентификатор способа группировки.</param>
		private static ClassObject GetClassDescriptionFromDb(Int32 id)
		{
			using (DatabaseGateway databaseGateway = DatabaseGateway.CreateDefaultGateway(false))
			{
				var classesGateway = new ClassesGateway(databaseGateway, null);

				// All reference classes are loaded and filtered in memory; SingleOrDefault gives
				// null for no match and throws if several classes match.
				ClassObject classObject = classesGateway
					.GetReferenceClasses(-1, false, false)
					.Classes
					.SingleOrDefault(c => c.Key.Id == id);

				return classObject;
			}
		}

		/// <summary>
		/// Получение способа группировки из БД обращением по Guid-идентификатору.
		/// </summary>
		/// <param name="classGuid">Guid-идентификатор класса.</param>
		private static ClassObject GetClassDescriptionFromDb(Guid classGuid)
		{
			using (DatabaseGateway databaseGateway = DatabaseGateway.CreateDefaultGateway(false))
			{
				var classesGateway = new ClassesGateway(databaseGateway, null);

				ClassObject classObject = classesGateway
					.GetReferenceClasses(-1, false, false)
					.Classes
					.SingleOrDefault(c => c.Key.Guid == classGuid);

				return classObject;
			}
		}

		/// <summary>
		/// Обновление кэша способов группировки по состоянию в базе данных.
		/// </summary>
		public static void RefreshClassesCache(DatabaseGateway database)
		{
			_logger.Debug("ClassesCache.RefreshClassesCache start");

			using (var _ = new WriteLockSlimHelper(LockGroups, 60000))
			{
				// Both maps are emptied under one write lock and refilled under another taken by
				// Add, so a lookup in between misses and goes to the database.
				ClearCacheStorages();
			}

			var classesGateway = new ClassesGateway(database, null);

			// The given database gateway is used as is; unlike the lookups, this method neither
			// creates nor disposes it.
			Add(classesGateway.GetReferenceClasses(-1, false, false).Classes);

			_logger.Debug("ClassesCache.RefreshClassesCache end");
		}

		public static void Remove(Int32 id)
		{
			using (var _ = new WriteLockSlimHelper(LockGroups, 60000))
			{
				if (_classes.TryGetValue(id, out var classObject))
				{
					_classes.Remove(id);

					// The class's Guid mapping goes too; for Guid.Empty no mapping exists, so that
					// removal changes nothing.
					_guidToIdClassesMap.Remove(classObject.Key.Guid);
				}
			}
		}

		/// <summary>
		/// Очистка кэша способов группировки.
		/// </summary>
		public static void Clear()
		{
			using (var _ = new WriteLockSlimHelper(LockGroups, 60000))
			{
				ClearCacheStorages();
			}
		}

		private static void ClearCacheStorages()
		{
			_classes.Clear();
			_guidToIdClassesMap.Clear();
		}
	}
}
