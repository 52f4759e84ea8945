using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.RPC.Server;

using Xunit;

namespace SelroLia.DOCs.Tests.Part021
{
	/// <summary>
	/// The application server's event-server link subscribes one watcher under the
	/// StaticReference key (ObjectWatchKey(StaticReference, 0, 0)); every object change of any
	/// reference must reach it, as it picks the static references itself.
	/// </summary>
	public class NotificationManagerStaticReferenceTests
	{
		private sealed class RecordingWatcher : WatcherItem
		{
			public readonly List<NotificationInfo> Received = new List<NotificationInfo>();

			public override NotifyWriter<NotificationData> Writer => null;

			public override void Notify(NotificationInfo info) => Received.Add(info);
		}

		[Fact]
		public void ObjectChangeOfAnyReferenceReachesTheStaticReferenceWatcher()
		{
			var watcher = new RecordingWatcher();
			var subscription = new KeyValuePair<WatchKey, WatcherItem>(
				new ObjectWatchKey(NotificationType.StaticReference, default, default), watcher);
			NotificationManager.Subscribe(subscription.Key, subscription.Value);

			try
			{
				NotificationManager.Notify(NotificationType.Objects, 73501, 12, 13, ChangeType.Changed, 0, async: false);

				var notification = Assert.IsType<ObjectNotification>(Assert.Single(watcher.Received));
				Assert.Equal(73501, notification.ReferenceId);
				Assert.Equal(13, notification.ObjectId);
			}
			finally
			{
				NotificationManager.Unsubscribe(new[] { subscription });
			}

			// Once unsubscribed, it hears nothing more.
			NotificationManager.Notify(NotificationType.Objects, 73501, 12, 13, ChangeType.Changed, 0, async: false);
			Assert.Single(watcher.Received);
		}
	}
}
