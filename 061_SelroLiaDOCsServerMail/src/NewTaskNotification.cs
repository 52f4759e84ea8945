/*
 * Notification for a newly sent task. On delivery it writes the task copy built by QueueSendTask
 * to the mail server's NewTask channel.
 */
using System.Threading.Tasks;
using NLog;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Mail.Services;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.Server.Mail
{
    public class NewTaskNotification : TaskNotification
    {
        public NewTaskNotification(MailTask task)
            : base(task)
        {
        }


        public override void SendNotification(AppMailServer mailServer)
        {
            mailServer.NewTask.Write(this.Task);
        }


    }
}
