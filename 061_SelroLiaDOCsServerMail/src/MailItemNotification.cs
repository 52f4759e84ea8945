/*
 * Base for notifications that deliver themselves: each subclass writes its own payload to one
 * channel of the given AppMailServer.
 */
using NLog;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Mail.Services;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.Server.Mail
{
    public abstract class MailItemNotification : NotificationInfo
    {

        public abstract void SendNotification(AppMailServer mailServer);
    }
}
