/*
 * Adapts an AppMailServer to the watcher interface. Writer exposes the server's Notify channel,
 * and Notify forwards only MailItemNotification instances, each of which picks its own server
 * channel; other notification types are ignored.
 */
using SelroLia.DOCs.Data.Mail.Services;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.Server.Mail
{
    public class MailWatcherItem : WatcherItem
    {
        private readonly AppMailServer _mailServer;

        public MailWatcherItem(AppMailServer mailServer)
        {
            _mailServer = mailServer;
        }


        public override NotifyWriter<NotificationData> Writer => _mailServer.Notify;


        public override void Notify(NotificationInfo info)
        {
            if (info is MailItemNotification mailNotification)
                mailNotification.SendNotification(_mailServer);
        }


    }
}
