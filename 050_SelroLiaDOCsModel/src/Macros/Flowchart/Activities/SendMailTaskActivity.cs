/*
 * Mail activity that sends the prepared data as a task rather than a message. Addresses that are
 * MailUser become task executors, and EMailAddress entries become the task's Emails list.
 * Attachments are added, and the return value tells whether the task was sent.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Отправка задачи по эл. почте.
    /// </summary>
    public sealed class SendMailTaskActivity : SendMailItemActivityBase
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly string Name = Texts.SendTaskText;

        public SendMailTaskActivity()
        {
            DisplayName = Name;
        }

        #region Code

        protected override bool ExecuteActivity(DOCsAccount account, MailAddress[] addresses, Attachment[] attachments, string subject, string text)
        {
            try
            {
                var task = new MailTask(account)
                {
                    Subject = subject
                };
                task.BuildBody(text);

                // Each MailUser becomes an executor built from its User.
                foreach (var mailAddress in addresses.OfType<MailUser>())
                    task.Executors.Add(new MailTaskExecutor(mailAddress.User));

                // Emails is replaced by a new list, not appended to. Addresses of any type other
                // than MailUser or EMailAddress pass neither filter and are dropped.
                task.Emails = addresses.OfType<EMailAddress>().ToList();

                foreach (var file in attachments)
                    task.Attachments.Add(file);

                // Any exception from Send is discarded, so the result comes only from IsSent.
                try
                {
                    task.Send();
                }
                catch
                {
                }

                return task.IsSent;
            }
            catch (Exception e)
            {
                throw new ActivityException(this, e);
            }
        }

        #endregion
    }
}
