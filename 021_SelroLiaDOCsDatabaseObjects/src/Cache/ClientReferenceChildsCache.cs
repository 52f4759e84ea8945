using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Collections;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	/// <summary>
	/// Кэш объекта группы для обозревателя.
	/// </summary>
	[Serializable]
	public class ClientReferenceChildsCache : ClientSideCache<Int32>
	{
		/// <summary>
		/// Lower bound for list capacity after a clear; the sets start with 32 times this.
		/// </summary>
		internal const int MinEstimatedCapacity = 8;

		#region properties, accessors & private fields

		/// <summary>Упорядоченный набор диапазонов идентификаторов родительских объектов-папок (пары минимум-максимум).</summary>
		public virtual List<int> SetsFolders { get; } = new List<int>(MinEstimatedCapacity * 32);
		/// <summary>Упорядоченный набор диапазонов идентификаторов родительских объектов, не являющихся папками (пары минимум-максимум).</summary>
		public virtual List<int> SetsNonFolders { get; } = new List<int>(MinEstimatedCapacity * 32);

		/// <summary>
		/// Ключ кэша.
		/// </summary>
		public override Object Key { get { return new Tuple<int, int>(ClientViewId, ReferenceId); } }
		/// <summary>
		/// Пуст ли кэш.
		/// </summary>
		public override Boolean IsEmpty
		{
			get
			{
				// Empty only when the base item collections and both range lists are empty.
				return
					base.IsEmpty &&
					(SetsFolders == null || SetsFolders.Count == 0) &&
					(SetsNonFolders == null || SetsNonFolders.Count == 0)
					;
			}
		}
		/// <summary>
		/// Идентификатор группы.
		/// </summary>
		public Int32 ReferenceId { get; }
		/// <summary>
		/// Поддерживает ли группа классы.
		/// </summary>
		public Boolean SupportsClasses { get; }
		/// <summary>
		/// Поддерживает ли группа рабочий стол.
		/// </summary>
		public Boolean SupportsDesktop { get; }
		/// <summary>
		/// Имя кэша.
		/// </summary>
		public override String Name { get { return String.Format("[{0}].[{1}].cache", ClientViewId, ReferenceId); } }

		#endregion

		/// <summary>Создание кэша, выполняется при создании нового кэша.</summary>
		/// <param name="maxLifeTimeSeconds">Время жизни кэша в секундах.</param>
		public ClientReferenceChildsCache(
			Int32 maxLifeTimeSeconds,
			Int32 clientViewId,
			Int32 referenceId,
			Boolean supportsClasses,
			Boolean supportsDesktop)
			: base(maxLifeTimeSeconds, clientViewId)
		{
			ReferenceId = referenceId;
			SupportsClasses = supportsClasses;
			SupportsDesktop = supportsDesktop;
			// A new cache starts actual, so readers treat it as valid before its first load.
			SetActual();
		}

		/// <summary>Удаляет из кэша указанные родительские идентификаторы списка.</summary>
		/// <param name="parentIds">Список идентификаторов родительских объектов для удаления из кэша.</param>
		/// <param name="forceRemove">Принудительное удаление идентификаторов из кэша.</param>
		public void InvalidateItems(IReadOnlyCollection<int> parentIds, Boolean forceRemove)
		{
			if (parentIds == null || parentIds.Count == 0)
			{
				return;
			}

			// One two-element array is reused for every id; each pass invalidates both the
			// positive and negative form of the parent.
			Int32[] itemsForRemove = new Int32[2];

			foreach (var parentId in parentIds)
			{
				// Zero is skipped because its positive and negative forms coincide and it never
				// marks a parent.
				if (parentId == 0)
				{
					continue;
				}

				itemsForRemove[0] = parentId;
				itemsForRemove[1] = -parentId;

				base.InvalidateItems(
					itemsForRemove,
					(hashSet, item) => hashSet.RemoveParentObject(item),
					forceRemove);
			}
		}

		public override void RemoveFromNotActual(IEnumerable<Int32> items)
		{
			RemoveFromCollection(ItemsNotActual, items);
		}

		public override void RestoreFromRemoved(IEnumerable<Int32> items)
		{
			RemoveFromCollection(ItemsRemoved, items);
		}

		private static void RemoveFromCollection(ConcurrentHashSet<Int32> collection, IEnumerable<Int32> itemsToRemove)
		{
			// Чтобы в is_empty операции было меньше:
			if (collection.Count > 0)
			{
				if (itemsToRemove != null)
				{
					// Приходится тут вручную перебирать, т.к. без блокировок.
					foreach (var item in itemsToRemove)
					{
						if (item != 0)
						{
							// Both signs are removed because an id may be stored as folder
							// (positive) or non-folder (negative).
							collection.Remove(item, -item);
						}
					}
				}
			}
		}

		public void UpdateItems(IList<Int32> newItems)
		{
			if (newItems == null)
			{
				throw new ArgumentNullException(nameof(newItems));
			}

			try
			{
				// Items is opened for writing before ItemsRemoved and closed after it, so the
				// nesting order of the two locks stays fixed.
				Items.BeginWrites();

				try
				{
					ItemsRemoved.BeginWrites();
					for (int i = 0; i < newItems.Count; i++)
					{
						var item = newItems[i];
						if (item != 0)
						{
							// Storing the positive form replaces any negative (non-folder) entry
							// for the same object.
							Items.RemoveAdd(-item, item);
							ItemsNotActual.Remove(item, -item);
							ItemsRemoved.Remove(item, -item);
						}
					}

					SetActual();
				}
				finally
				{
					ItemsRemoved.EndWrites();
				}
			}
			finally
			{
				Items.EndWrites();
			}

		}

		/// <summary>
		/// Признак дочерних объектов.
		/// </summary>
		/// <param name="parentID">Идентификатор родительского объекта для проверки признака дочерних объектов.</param>
		/// <returns>Возвращает признак дочерних объектов.</returns>
		public ObjectChildInfo GetObjectChildInfo(Int32 parentID)
		{
			// Zero and an empty cache both mean no child information.
			if (parentID == 0 || IsEmpty)
			{
				return ObjectChildInfo.None;
			}

			try
			{
				// Callers must check IsValid and IsAlive first; otherwise the answer may come from
				// a stale cache.
				Items?.BeginReads();

				// пока не актуален // фантомный - при вызове этого гетера обязательно надо проверить cache.IsValid==true и cache.IsAlive==true иначе кэш - фантом
				if (ItemsNotActual.ContainsAny(parentID, -parentID))
				{
					return ObjectChildInfo.None;
				}
				// не актуален - будет обновлен и по идее передан в apartRows в следующий раз при Request отображения
				if (ItemsRemoved.ContainsAny(parentID, -parentID))
				{
					return ObjectChildInfo.None;
				}

				// Lookups below use the absolute id; the sign in Items encodes folder versus
				// non-folder.
				parentID = Math.Abs(parentID);

				// был добавлен в справочник
				if (Items != null)
				{
					// был добавлен в справочник как папка
					var existsId = Items.Contains(parentID);
					// Without class support an object is never reported as a folder, only as a
					// non-folder or none.
					if (SupportsClasses && existsId)
					{
						return ObjectChildInfo.Folder;
					}

					// был добавлен в справочник как лист
					if (Items.Contains(-parentID))
					{
						return ObjectChildInfo.NonFolder;
					}
				}

				try
				{
					// If the read lock is not obtained in time the range lists are skipped and
					// None is returned.
					if (Sync.TryEnterReadLock(DefaultWaitReadTimeout))
					{
						// загружен из базы как папка
						if (SupportsClasses && SetsFolders.BinaryExists(parentID))
						{
							return ObjectChildInfo.Folder;
						}

						// загружен из базы как лист
						if (SetsNonFolders.BinaryExists(parentID))
						{
							return ObjectChildInfo.NonFolder;
						}
					}
				}
				finally
				{
					// Exits only when the lock was actually taken, since TryEnterReadLock may have
					// failed.
					if (Sync.IsReadLockHeld)
					{
						Sync.ExitReadLock();
					}
				}

				return ObjectChildInfo.None;
			}
			finally
			{
				Items?.EndReads();
			}
		}

		/// <summary>Приблизительное размер кеша в ОЗУ.</summary>
		public override int GetEstimatedCacheSize()
		{
			// Each range bound is an Int32, counted as 4 bytes.
			return
				base.GetEstimatedCacheSize() +
				SetsFolders.Count * 4 +
				SetsNonFolders.Count * 4;
		}

		/// <summary>Очистка кэша.</summary>
		public override void Clear()
		{
			base.Clear();
			ClearSets(MinEstimatedCapacity);
		}

		/// <summary>Очистка списка идентификаторов объектов с детьми.</summary>
		/// <param name="estimatedCapacity">Начальная вместимость списка.</param>
		public void ClearSets(int estimatedCapacity)
		{
			try
			{
				if (estimatedCapacity < MinEstimatedCapacity)
				{
					estimatedCapacity = MinEstimatedCapacity;
				}

				// On lock timeout the lists are left unchanged without any error.
				if (Sync.TryEnterWriteLock(DefaultWaitWriteTimeout))
				{
					SetsFolders.Clear();
					SetsFolders.Capacity = estimatedCapacity;

					SetsNonFolders.Clear();
					SetsNonFolders.Capacity = estimatedCapacity;
				}
			}
			finally
			{
				if (Sync.IsWriteLockHeld)
				{
					Sync.ExitWriteLock();
				}
			}
		}

		public void Add(Int32 parentId, ObjectChildInfo hasChildren)
		{
			Items.AddOrUpdateParentObject(parentId, hasChildren);
			ItemsNotActual.RemoveParentObject(parentId);
			ItemsRemoved.RemoveParentObject(parentId);
		}

		public void SortSetFolders()
		{
			try
			{
				// Both lists are sorted under one write lock so BinaryExists never sees a
				// half-sorted list; a lock timeout leaves them unsorted.
				if (Sync.TryEnterWriteLock(DefaultWaitWriteTimeout))
				{
					SetsFolders.Sort();
					SetsNonFolders.Sort();
				}
			}
			finally
			{
				if (Sync.IsWriteLockHeld)
				{
					Sync.ExitWriteLock();
				}
			}
		}
	}
}
