/*
 * Watcher item that passes object notifications on to the event server connection and ignores any
 * other kind of notification; it has no writer, so it returns null.
 */
using System.ServiceModel;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.Server.EventServer
{
	internal class ReferenceChangeWatcher : WatcherItem
	{
		public override NotifyWriter<NotificationData> Writer
		{
			get { return null; }
		}

		public override void Notify( NotificationInfo info )
		{
			if ( info is ObjectNotification )
				EventServerConnection.ProcessNotification( (ObjectNotification)info );
		}
	}
}
