/*
 * Wraps one trimmed message copy and, on delivery, writes it to the server's NewMessage channel;
 * both the receive and send queuing paths in MailServerService produce it.
 */
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Mail.Services;

namespace SelroLia.DOCs.Server.Mail
{
    public class MailNotification : MailItemNotification
    {
        public MailNotification(MailMessage message)
        {
            Message = message;
        }


        public MailMessage Message { get; }


        public override void SendNotification(AppMailServer mailServer)
        {
            mailServer.NewMessage.Write(this.Message);
        }


    }
}
