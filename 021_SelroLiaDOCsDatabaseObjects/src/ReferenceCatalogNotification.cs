/*
 * Defines the key, payload and watcher for reference catalog changes. NotificationManager looks
 * subscribers up by ReferenceCatalogWatchKey and wraps the change in a
 * ReferenceCatalogNotification. Each ReferenceCatalogWatcherItem then turns it into
 * NotificationData for its writer.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.DatabaseObjects
{
	public class ReferenceCatalogWatchKey : WatchKey
	{
		public readonly NotificationType Type;

		public ReferenceCatalogWatchKey(NotificationType type)
		{
			Type = type;
		}
		
		/// <summary>
		/// Two keys with the same type hash alike and compare equal, which matches Equals below.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)Type;
		}
		
		public override bool Equals(object obj)
		{
			// Against any other class the base reference comparison applies, so a distinct object
			// compares unequal.
			return obj is ReferenceCatalogWatchKey other ? other.Type == Type : base.Equals(obj);
		}

		public override string ToString()
		{
			return Type.ToString();
		}
	}

	public class ReferenceCatalogNotification : NotificationInfo
	{
		public readonly int ReferenceId;
		public readonly ChangeType ChangeType;
		public readonly int ClientView;

		public ReferenceCatalogNotification(int referenceId, ChangeType changeType, int clientView)
		{
			ReferenceId = referenceId;
			ChangeType = changeType;
			ClientView = clientView;
		}
	}

	public class ReferenceCatalogWatcherItem : WatcherItem
	{
		private readonly NotifyWriter<NotificationData> _writer;

		public int WatcherId { get; }
		public NotificationType Type { get; }

		public override NotifyWriter<NotificationData> Writer => _writer;

		public ReferenceCatalogWatcherItem(NotifyWriter<NotificationData> writer, int watcherId, NotificationType type)
		{
			_writer = writer;
			WatcherId = watcherId;
			Type = type;
		}

		public override void Notify(NotificationInfo info)
		{
			// Notifications of any other kind are ignored.
			if(!(info is ReferenceCatalogNotification notificatonData))
				return;

			NotificationData data = new NotificationData(WatcherId, Type, notificatonData.ReferenceId, notificatonData.ChangeType, notificatonData.ClientView);

			_writer.Write(data);
		}
	}
}
