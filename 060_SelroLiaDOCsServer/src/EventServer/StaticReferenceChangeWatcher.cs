/*
 * Forwards object notifications to the event service only when the reference id is positive and
 * the id's parameter group is listed in StaticParameterGroups. Each answer is cached by id. An id
 * with no cached group is forwarded without being cached.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.RPC.Server;

using Cache = SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.Server.EventServer;

internal class StaticReferenceChangeWatcher : WatcherItem
{
	/// <summary>
	/// Maps a reference id to whether its notifications are forwarded. Entries are never removed.
	/// </summary>
	private readonly Dictionary<int, bool> _references = new();

	public override NotifyWriter<NotificationData> Writer => null;

	public override void Notify(NotificationInfo info)
	{
		if (info is ObjectNotification notification)
			if (CanNotify(notification.ReferenceId))
				EventServerConnection.ProcessNotification(notification);
	}

	private bool CanNotify(int referenceId)
	{
		if (referenceId <= 0)
			return false;

		// This read takes the same lock as the writes, so it cannot overlap a concurrent insert.
		bool notify;
		lock (_references)
		{
			if (_references.TryGetValue(referenceId, out notify))
				return notify;
		}

		// The lookup runs outside the lock, so two threads may work out the same id. Both then
		// store the same value.
		ParameterGroup group = Cache.ParameterGroupCache.Get(referenceId);

		// An unknown group is forwarded but not cached, so the next notification for that id looks
		// it up again.
		if (group == null)
			return true;

		lock (_references)
		{
			notify = StaticParameterGroups.Contains(group.Key.Guid);
			_references[referenceId] = notify;
		}

		return notify;
	}
}
