/*
 * Carries one recipient's map of negated account id to changed task ids, built by
 * QueueTaskChanged, and writes it unchanged to the server's TaskChanged channel.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Mail.Services;

namespace SelroLia.DOCs.Server.Mail
{
    public class TaskChangedNotification : MailItemNotification
    {
        private readonly Dictionary<int, List<int>> _taskIds;

        public TaskChangedNotification(Dictionary<int, List<int>> taskIds)
        {
            _taskIds = taskIds;
        }


        public override void SendNotification(AppMailServer mailServer)
        {
            mailServer.TaskChanged.Write(this._taskIds);
        }


    }
}
