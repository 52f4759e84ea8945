/*
 * Signals a task read-status change for one account. It writes the stored account id, a negated
 * user id from QueueReadStatusChanged, to UnreadTaskCountChanged.
 */
using SelroLia.DOCs.Data.Mail.Services;

namespace SelroLia.DOCs.Server.Mail
{
    public class TaskReadNotification : MailItemNotification
    {
        private readonly int _accountId;

        public TaskReadNotification(int accountId)
        {
            _accountId = accountId;
        }


        public override void SendNotification(AppMailServer mailServer)
        {
            mailServer.UnreadTaskCountChanged.Write(this._accountId);
        }
    }
}
