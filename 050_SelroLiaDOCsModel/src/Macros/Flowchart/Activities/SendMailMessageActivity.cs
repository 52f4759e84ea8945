/*
 * Mail activity that sends a message built from the data prepared by SendMailItemActivityBase. It
 * fills a MailMessage with the account, subject, body text, recipient addresses and attachments.
 * It then sends the message and reports whether it was sent.
 */
using System;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Отправка сообщения.
    /// </summary>
    public sealed class SendMailMessageActivity : SendMailItemActivityBase
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly string Name = Texts.SendMessageText;

        public SendMailMessageActivity()
        {
            DisplayName = Name;
        }

        #region Code

        protected override bool ExecuteActivity(DOCsAccount account, MailAddress[] addresses, Attachment[] attachments, string subject, string text)
        {
            try
            {
                // The message is disposed when the using block ends, after IsSent has been read.
                using (var message = new MailMessage(account))
                {
                    message.Subject = subject;
                    message.BuildBody(text);

                    // Every address goes into To, so all recipients are direct recipients.
                    foreach (var address in addresses)
                        message.To.Add(address);

                    foreach (var attachment in attachments)
                        message.Attachments.Add(attachment);

                    // Any exception from Send is discarded, so the returned value comes only from
                    // IsSent.
                    try
                    {
                        message.Send();
                    }
                    catch
                    {
                    }

                    return message.IsSent;
                }
            }
            catch (Exception e)
            {
                // Failures while building the message are rethrown as ActivityException for this
                // activity.
                throw new ActivityException(this, e);
            }
        }

        #endregion
    }
}
