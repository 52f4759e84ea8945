/*
 * Tracks a connection's storages through weak references, so being listed here does not keep a
 * storage alive. Storages add themselves when created and remove themselves on Dispose.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Хранилища справочников подключения.
	/// </summary>
	public sealed class ReferencesStorageCollection : IEnumerable<ReferencesStorage>
	{
		private readonly List<WeakReference<ReferencesStorage>> _storages = new List<WeakReference<ReferencesStorage>>();

		internal ReferencesStorageCollection(ServerConnection connection)
		{
			Connection = connection;
		}

		public ServerConnection Connection { get; }

		internal void Add(ReferencesStorage storage)
		{
			lock (_storages)
			{
				// Entries whose storage has been collected are pruned on each Add.
				_storages.RemoveAll(w => !w.TryGetTarget(out _));
				_storages.Add(new WeakReference<ReferencesStorage>(storage));
			}
		}

		internal void Remove(ReferencesStorage storage)
		{
			lock (_storages)
				_storages.RemoveAll(w => !w.TryGetTarget(out var s) || ReferenceEquals(s, storage));
		}

		public IEnumerator<ReferencesStorage> GetEnumerator()
		{
			// Live, undisposed storages are copied under the lock, so callers iterate without
			// holding it and later changes do not affect them.
			List<ReferencesStorage> alive = new List<ReferencesStorage>();
			lock (_storages)
			{
				foreach (var weak in _storages)
				{
					if (weak.TryGetTarget(out var storage) && !storage.IsDisposed)
						alive.Add(storage);
				}
			}

			return alive.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
