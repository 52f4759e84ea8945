/*
 * Turns object and access-change notifications into NotificationData records tagged with this
 * watcher's id and type, and writes them to one client writer.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.DatabaseObjects
{
	public class ObjectWatcherItem : WatcherItem
	{
		private readonly NotifyWriter<NotificationData> _writer;

		public int WatcherId { get; }
		public NotificationType Type { get; }

		public override NotifyWriter<NotificationData> Writer => _writer;

		public ObjectWatcherItem(NotifyWriter<NotificationData> writer, int watcherId, NotificationType type)
		{
			// A null writer is rejected here, so Writer is never null for this class.
			_writer = writer ?? throw new System.ArgumentNullException(nameof(writer));
			WatcherId = watcherId;
			Type = type;
		}

		public override void Notify(NotificationInfo info)
		{
			NotificationData data;

			switch (info)
			{
				case ObjectNotification objectsNotification:
					data = new NotificationData(WatcherId, Type, objectsNotification.ReferenceId, objectsNotification.ChangeType, objectsNotification.ClientView)
					{
						ObjectId = objectsNotification.ObjectId
					};
					break;
				case AccessChangeNotification accessNotification:
					// The user id travels in the last argument, with reference 0 and
					// ChangeType.None.
					data = new NotificationData(WatcherId, Type, 0, ChangeType.None, accessNotification.UserId);
					break;
				// Any other kind of notification, such as a hierarchy or catalog one, is dropped
				// without writing anything.
				default:
					return;
			}

			_writer.Write(data);
		}
	}
}
