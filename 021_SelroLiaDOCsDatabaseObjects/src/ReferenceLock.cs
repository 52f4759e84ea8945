/*
 * Keeps one process-wide monitor per pair of group id and lock type, so that callers holding the
 * same pair run one at a time. Acquire gets or creates the shared sync object under the
 * dictionary's SyncRoot, then returns a Lock that enters it. Disposing the Lock releases it. Sync
 * objects are never removed from the dictionary.
 */
namespace SelroLia.DOCs.DatabaseObjects
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Threading;

	internal static class ReferenceLock
	{
		private static readonly Dictionary<SyncObjectKey, object> _syncObjects = new Dictionary<SyncObjectKey, object>(50);

		public static Lock Acquire(int groupId, ReferenceLockType lockType)
		{
			object syncObject;

			lock (((ICollection) _syncObjects).SyncRoot)
			{
				var key = new SyncObjectKey(groupId, lockType);
				if (!_syncObjects.TryGetValue(key, out syncObject))
					_syncObjects.Add(key, syncObject = new object());
			}

			return new Lock(syncObject);
		}

		public class Lock : IDisposable
		{
			private object _syncObject;

			public Lock(object syncObject)
			{
				// Waits up to 30 seconds, then throws ApplicationException instead of blocking
				// forever.
				if (!Monitor.TryEnter(syncObject, TimeSpan.FromSeconds(30)))
					throw new ApplicationException("deadlock");
				_syncObject = syncObject;
			}

			public void Dispose()
			{
				if (_syncObject != null)
				{
					Monitor.Exit(_syncObject);
					_syncObject = null;
				}
			}
		}

		private sealed class SyncObjectKey
		{
			private readonly int _groupId;
			private readonly ReferenceLockType _lockType;

			public SyncObjectKey(int groupId, ReferenceLockType lockType)
			{
				_groupId = groupId;
				_lockType = lockType;
			}

			public override int GetHashCode()
			{
				// Equal keys always hash alike; differing keys may collide, which Equals then
				// separates.
				return _groupId ^ _lockType.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				if (obj is SyncObjectKey key)
					return _groupId == key._groupId && _lockType == key._lockType;
				return ReferenceEquals(this, obj);
			}
		}
	}
}
