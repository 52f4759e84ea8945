/*
 * Keeps a process-wide map from user id to a timestamped list of group ids, guarded by one
 * reader-writer lock. SetUserInfo first calls RemoveUserInfo, which sweeps expired entries, so
 * each store also prunes the map. Reads return only entries still inside their 600-second
 * lifetime. StartCache clears the map and launches a background loop that sweeps expired entries
 * at random intervals until StopCache signals the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public class UserGroups
	{
		internal static readonly TimeSpan CacheLifeTime = TimeSpan.FromSeconds(600);

		public DateTime LastUpdate { get; set; }
		/// <summary>
		/// Alive while at most 600 seconds have passed since LastUpdate, so LastUpdate must be UTC;
		/// an entry updated 601 seconds ago counts as expired.
		/// </summary>
		public bool IsAlive => DateTime.UtcNow - LastUpdate <= CacheLifeTime;

		public List<int> Groups { get; set; }
	}

	public static class UserGroupsCache
	{
		public static volatile bool CacheStarted = false;

		private static readonly ReaderWriterLockSlim _lock
			= new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		private static readonly Dictionary<int, UserGroups> _userGroups = new Dictionary<int, UserGroups>();

		private static readonly ManualResetEventSlim ResourcesCleanerResetEvent = new ManualResetEventSlim(false);

		public static bool IsEmpty => _userGroups.Count == 0;

		public static TimeSpan CacheReadsTime { get; private set; }

		public static void Clear()
		{
			using (var writeLockSlimHelper = new WriteLockSlimHelper(_lock, 60000))
			{
				_userGroups.Clear();
			}
		}

		public static void SetUserInfo(int userId, UserGroups userGroups)
		{
			RemoveUserInfo(userId);

			if (userGroups == null)
				return;

			try
			{
				// If the write lock is not obtained within the timeout, the entry is silently not
				// stored; the finally block releases only a lock actually held.
				if (_lock.TryEnterWriteLock(BaseCache.DefaultWaitDeleteTimeout))
					_userGroups[userId] = userGroups;
			}
			finally
			{
				if (_lock.IsWriteLockHeld)
					_lock.ExitWriteLock();
			}
		}

		public static void RemoveUserInfo(int userId)
		{
			RemoveNotActual();

			if (_userGroups == null || _userGroups.Count == 0)
				return;

			try
			{
				if (_lock.TryEnterWriteLock(BaseCache.DefaultWaitDeleteTimeout))
				{
					_userGroups.Remove(userId);
					// userId is also matched against each entry's group ids and those entries are
					// evicted too; keys are collected first because a dictionary cannot be
					// modified while it is being enumerated.
					var removeKeys = new List<int>(_userGroups.Count);
					foreach (var keyValuePair in _userGroups)
					{
						if (keyValuePair.Value.Groups.Contains(userId))
						{
							removeKeys.Add(keyValuePair.Key);
						}
					}

					removeKeys.ForEach(user => _userGroups.Remove(user));
				}
			}
			finally
			{
				if (_lock.IsWriteLockHeld)
					_lock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Reads under the read lock, and returns null both for a missing entry and for one
		/// past its lifetime.
		/// </summary>
		public static UserGroups TryGetUserGroups(int userId)
		{
			_lock.EnterReadLock();
			try
			{
				if (_userGroups == null || _userGroups.Count == 0)
					return null;

				UserGroups userGroups;
				if (!_userGroups.TryGetValue(userId, out userGroups) || !userGroups.IsAlive)
					return null;

				return userGroups;
			}
			finally
			{
				_lock.ExitReadLock();
			}
		}

		internal static void RemoveNotActual()
		{
			var
				cache = _userGroups;
			// Returns early without taking the lock when there is nothing to sweep.
			if (cache == null || cache.Count == 0)
				return;

			try
			{
				if (_lock.TryEnterWriteLock(BaseCache.DefaultWaitWriteTimeout))
				{
					cache.RemoveAll(c => !c.IsAlive);
				}
			}
			finally
			{
				if (_lock.IsWriteLockHeld)
					_lock.ExitWriteLock();
			}
		}

		private static void ResourcesCleaner()
		{
			while (true)
			{
				// The wait is picked between one and three cache lifetimes, in milliseconds, so
				// sweeps do not run on a fixed period.
				var seconds = BaseCache.DefaultLifeTimeSeconds * 1000;
				var waitTime = ThreadSafeRandom.Next(seconds, seconds * 3);
				// Wait returns true once StopCache sets the event; the loop still sweeps once more
				// before it exits.
				var stopped = ResourcesCleanerResetEvent.Wait(waitTime);

				RemoveNotActual();

				if (stopped || _userGroups == null)
					break;
			}
		}

		internal static void StartCache()
		{
			if (CacheStarted)
				return;

			// Clearing before the cleaner starts means no entry survives from before the restart.
			Clear();

			Task.Run(() => ResourcesCleaner());
			CacheStarted = true;
		}

		public static void StopCache()
		{
			CacheStarted = false;
			Clear();
			ResourcesCleanerResetEvent.Set();
		}
	}
}
