/*
 * Base for notifications about a single task, holding the task copy given at construction.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Server.Mail
{
    public abstract class TaskNotification : MailItemNotification
    {
        public TaskNotification(MailTask task)
        {
            Task = task;
        }


        public MailTask Task { get; }


    }
}
