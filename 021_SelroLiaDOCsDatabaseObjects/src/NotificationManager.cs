/*
 * Keeps a process-wide registry of watchers grouped by watch key and delivers change notifications
 * to them. Subscribe appends a watcher to the linked list for its key and stores the list node on
 * the watcher, so Unsubscribe can remove it directly and later drop lists that became empty. The
 * Notify overloads and NotifyAll build a NotificationInfo, copy the matching watchers into a
 * snapshot list under the reader lock, and pass it to NotifyWatchers, on the thread pool by
 * default. The dictionary is guarded by a reader-writer lock, and each list is guarded by locking
 * the list itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects
{
	public static class NotificationManager
	{
		public static void Subscribe(WatchKey key, WatcherItem watcher)
		{
			using (ReaderLock.Lock(_watchersLock))
			{
				if (_watchers.TryGetValue(key, out LinkedList<WatcherItem> currentList))
				{
					lock (currentList)
					{
						// The node returned by AddLast is kept on the watcher so Unsubscribe can
						// remove it in constant time without searching the list.
						watcher.Node = currentList.AddLast(watcher);
					}
				}
				else
				{
					// Adding a key changes the dictionary, which needs the writer lock. Another
					// thread may have added the same key while this one waited for the upgrade,
					// so the key is looked up again before adding.
					LockCookie lockCookie = _watchersLock.UpgradeToWriterLock(ReaderLock.Timeout);
					{
						try
						{
							if (!_watchers.TryGetValue(key, out currentList))
								_watchers.Add(key, currentList = new LinkedList<WatcherItem>());
							// No lock on currentList is needed here: the writer lock shuts out
							// every reader, and in this class the lists are only reached while
							// _watchersLock is held.
							watcher.Node = currentList.AddLast(watcher);
						}
						finally
						{
							// Downgrading returns this thread to the reader lock, which the using
							// block then releases.
							_watchersLock.DowngradeFromWriterLock(ref lockCookie);
						}
					}
				}
			}
		}

		/// <summary>
		/// Works in two phases. It first removes nodes under the reader lock and records keys whose
		/// list became empty, then takes the writer lock only if there are such keys to drop.
		/// </summary>
		public static void Unsubscribe(IEnumerable<KeyValuePair<WatchKey, WatcherItem>> items)
		{
			List<WatchKey> emptyKeys = new List<WatchKey>();

			using (ReaderLock.Lock(_watchersLock))
			{
				foreach (KeyValuePair<WatchKey, WatcherItem> item in items)
				{
					// A null Node marks a watcher that is not subscribed or was already removed,
					// so a repeated unsubscribe does nothing.
					if (item.Value.Node != null && _watchers.TryGetValue(item.Key, out LinkedList<WatcherItem> currentCollection))
					{
						lock (currentCollection)
						{
							currentCollection.Remove(item.Value.Node);
							item.Value.Node = null;

							if (currentCollection.Count == 0)
								emptyKeys.Add(item.Key);
						}
					}
				}
			}

			if (emptyKeys.Count == 0)
				return;

			using (WriterLock.Lock(_watchersLock))
			{
				foreach (WatchKey watchKey in emptyKeys)
				{
					if (_watchers.TryGetValue(watchKey, out LinkedList<WatcherItem> currentList))
					{
						lock (currentList)
						{
							// The count is checked again because a Subscribe between the two
							// phases may have refilled the list. Removing the key then would lose
							// that subscription. A key recorded twice fails the lookup the second
							// time and is skipped.
							if (currentList.Count == 0)
								_watchers.Remove(watchKey);
						}
					}
				}
			}
		}

		/// <summary>
		/// A watcher subscribed under several of the given keys is copied once per key, so it is
		/// notified more than once. The capacity is only a starting size: three keys reserve six
		/// slots.
		/// </summary>
		public static void NotifyAll(ICollection<WatchKey> keys, NotificationInfo info, bool async = true)
		{
			info.Watchers = new List<WatcherItem>(keys.Count * 2);

			using (ReaderLock.Lock(_watchersLock))
			{
				foreach (WatchKey key in keys)
				{
					if (_watchers.TryGetValue(key, out LinkedList<WatcherItem> currentList))
						AddItems(info.Watchers, currentList);
				}
			}

			if (info.Watchers.Count == 0)
				return;

			if (async)
				ThreadPool.QueueUserWorkItem(NotifyWatchers, info);
			else
				NotifyWatchers(info);
		}

		/// <summary>
		/// Reading needs _watchersLock held for reading. Adding or removing keys needs it held for
		/// writing. Lookups depend on the equality of the derived WatchKey types.
		/// </summary>
		private static readonly Dictionary<WatchKey, LinkedList<WatcherItem>> _watchers = new Dictionary<WatchKey, LinkedList<WatcherItem>>();
		private static readonly ReaderWriterLock _watchersLock = new ReaderWriterLock();

		internal static void NotifyAccessChanged(NotificationType type, int userId)
		{
			// userId goes in as clientView and delivery is synchronous, so watchers have been
			// called before this returns.
			Notify(type, 0, 0, 0, 0, 0, userId, false);
		}

		internal static void Notify(NotificationType type, int referenceId, ChangeType changeType, int clientView, bool async = true)
		{
			Notify(type, referenceId, 0, 0, 0, changeType, clientView, async);
		}
		
		internal static void Notify(NotificationType type, int referenceId, int objectId, int newObjectId, ChangeType changeType, int clientView, bool async = true)
		{
			Notify(type, referenceId, objectId, newObjectId, 0, changeType, clientView, async);
		}
		
		internal static void NotifyParent(NotificationType type, int referenceId, int objectId, int parentId, ChangeType changeType, int clientView, bool async = true)
		{
			Notify(type, referenceId, objectId, 0, parentId, changeType, clientView, async);
		}
		
		private static void Notify(NotificationType type, int referenceId, int objectId, int newObjectId, int parentId, ChangeType changeType, int clientView, bool async = true)
		{
			NotificationInfo info;
			// An unsupported type throws here, before any lock is taken or watcher collected.
			switch (type)
			{
				case NotificationType.Objects:
				case NotificationType.ObjectsWithDescendants:
				case NotificationType.ObjectsExceptAreas:
				case NotificationType.AllObjects:
					info = new ObjectNotification(referenceId, newObjectId, changeType, clientView);
					break;
				case NotificationType.HierarchyItems:
				case NotificationType.HierarchyItemsWithDescendants:
				case NotificationType.HierarchyAreas:
					info = new HierarchyLinkNotification(referenceId, objectId, parentId, changeType, clientView);
					break;
				case NotificationType.ReferenceCatalog:
					info = new ReferenceCatalogNotification(referenceId, changeType, clientView);
					break;
				case NotificationType.AccessRights:
					info = new AccessChangeNotification(clientView);
					break;
				default:
					throw new NotSupportedException(type.EnumToString());
			}

			info.Watchers = new List<WatcherItem>();

			using (ReaderLock.Lock(_watchersLock))
			{
				WatchKey key;
				switch (type)
				{
					case NotificationType.Objects:
					case NotificationType.ObjectsWithDescendants:
					case NotificationType.ObjectsExceptAreas:
					case NotificationType.AllObjects:
					case NotificationType.HierarchyItems:
					case NotificationType.HierarchyItemsWithDescendants:
					case NotificationType.HierarchyAreas:
						// Object and hierarchy changes reach five kinds of subscriber: AllObjects
						// for any reference, AllObjects for this reference, StaticReference (any
						// reference), this type for the whole reference, and this type for the exact object.
						key = new ObjectWatchKey(NotificationType.AllObjects);
						if (_watchers.TryGetValue(key, out LinkedList<WatcherItem> currentWatchers))
							AddItems(info.Watchers, currentWatchers);

						key = new ObjectWatchKey(NotificationType.AllObjects, referenceId);
						if (_watchers.TryGetValue(key, out currentWatchers))
							AddItems(info.Watchers, currentWatchers);

						key = new ObjectWatchKey(NotificationType.StaticReference);
						if (_watchers.TryGetValue(key, out currentWatchers))
							AddItems(info.Watchers, currentWatchers);

						// When objectId is 0, the reference-wide key of this type is skipped and
						// only the lookup below runs, with objectId 0.
						if (objectId != 0)
						{
							key = new ObjectWatchKey(type, referenceId);
							if (_watchers.TryGetValue(key, out currentWatchers))
								AddItems(info.Watchers, currentWatchers);
						}

						key = new ObjectWatchKey(type, referenceId, objectId);
						if (_watchers.TryGetValue(key, out currentWatchers))
							AddItems(info.Watchers, currentWatchers);
						break;
					case NotificationType.AccessRights:
						// Access-rights subscribers are keyed by clientView. For
						// NotifyAccessChanged, that is the user id.
						key = new AccessChangedNotificationWatchKey(NotificationType.AccessRights, clientView);
						if (_watchers.TryGetValue(key, out currentWatchers))
							AddItems(info.Watchers, currentWatchers);
						break;
					case NotificationType.ReferenceCatalog:
						key = new ReferenceCatalogWatchKey(type);
						if (_watchers.TryGetValue(key, out currentWatchers))
							AddItems(info.Watchers, currentWatchers);
						break;
				}
			}

			if (info.Watchers.Count == 0)
				return;

			if (async)
				ThreadPool.QueueUserWorkItem(NotifyWatchers, info);
			else
				NotifyWatchers(info);
		}

		/// <summary>
		/// Locking the source list stops a concurrent Subscribe or Unsubscribe from changing it
		/// mid-copy. The copy lets delivery run with no locks held.
		/// </summary>
		private static void AddItems(List<WatcherItem> collection, IEnumerable<WatcherItem> items)
		{
			lock (items)
				collection.AddRange(items);
		}

		private static void NotifyWatchers(object state)
		{
			try
			{
				ProductConfiguration.SetCurrentThreadCulture();
				NotificationInfo info = (NotificationInfo)state;
				foreach (WatcherItem watcher in info.Watchers)
				{
					// A watcher closed after the snapshot was taken is still in the list, so it is
					// skipped here.
					if (watcher.IsClosed)
					{
						continue;
					}
					try
					{
						watcher.Notify(info);
					}
					catch (Exception ex)
					{
						// A failing watcher is logged and does not stop delivery to the rest.
						Fault.LogError(ex);
					}
				}
			}
			catch (Exception e)
			{
				// Nothing may escape, because an unhandled exception in a thread-pool callback
				// ends the process.
				Fault.LogError(e);
			}
		}
	}

	/// <summary>
	/// Derived keys are the dictionary keys in _watchers, so their equality decides which
	/// subscribers a notification reaches.
	/// </summary>
	public abstract class WatchKey
	{
		protected WatchKey()
		{
		}
	}
}
