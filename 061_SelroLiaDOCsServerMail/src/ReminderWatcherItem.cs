/*
 * Links reminder notifications to one mail server: the watcher's Writer is that server's Notify
 * writer, and Notify hands reminder notifications to the server.
 */
using SelroLia.DOCs.Data.Mail.Services;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.Server.Mail
{
	public class ReminderWatcherItem : WatcherItem
	{
		private readonly AppMailServer _mailServer;

		public ReminderWatcherItem(AppMailServer mailServer)
		{
			_mailServer = mailServer;
		}

		public override NotifyWriter<NotificationData> Writer
		{
			get
			{
				return _mailServer.Notify;
			}
		}

		/// <summary>
		/// Any other NotificationInfo type, or null, yields null from the as-cast, so the
		/// null-conditional call skips it without error.
		/// </summary>
		public override void Notify(NotificationInfo info)
		{
			(info as ReminderNotification)?.SendNotification(_mailServer);
		}
	}
}
