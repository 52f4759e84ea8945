/*
 * Carries one reminder id as a notification; sending it writes that id to the given mail server's
 * ReminderChanged writer.
 */
using SelroLia.DOCs.Data.Mail.Services;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.Server.Mail
{
	public class ReminderNotification : NotificationInfo
	{
		private readonly int _reminderId;

		public ReminderNotification(int reminderId)
		{
			_reminderId = reminderId;
		}

		public void SendNotification(AppMailServer mailServer)
		{
			mailServer.ReminderChanged.Write(_reminderId);
		}
	}
}
