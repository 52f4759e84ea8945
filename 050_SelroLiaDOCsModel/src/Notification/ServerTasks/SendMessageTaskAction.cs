/*
 * Server task action that mails a message template to recipients resolved against the macro
 * context. Execute resolves recipients, looks up the template, formats subject and body,
 * optionally attaches the context object, and sends; when something goes wrong it logs the error
 * and mails a plain-text notice to the configured administrators. Recipients come from e-mail
 * literals, user or group ids, and formula results, and resolve into MailUser and EMailAddress
 * entries. The two kinds are delivered as separate messages, with send failures gathered into one
 * AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.MessageTemplates;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.References.MessageTemplates;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
    public class SendMessageTaskAction : TaskAction
    {
        public SendMessageTaskAction()
        {
            // Both lists start empty, so an action built in code has empty rather than null
            // recipient lists.
            this.MessageRecipients = new List<MessageRecipient>();
            this.Administrators = new List<MessageRecipient>();
        }

        [XmlElement]
        public List<MessageRecipient> MessageRecipients { get; set; }

        /// <summary>
        /// Administrators receive only error notices from NotifyAboutException, never the templated
        /// message.
        /// </summary>
        [XmlElement]
        public List<MessageRecipient> Administrators { get; set; }

        [XmlAttribute]
        public Guid MessageTemplateId { get; set; }

        [XmlAttribute]
        public bool AttachObject { get; set; }

        public override string Name => Texts.SendMessageTaskActionName;

        /// <summary>
        /// A missing context, no resolvable recipients or a missing template yield a failed result
        /// rather than an exception; anything thrown inside the try is logged and also returned as
        /// a failed result.
        /// </summary>
        public override TaskActionResult Execute(MacroContext context)
        {
            if (context == null)
            {
                return new TaskActionResult(Messages.MacroContextNotDefined, false);
            }
            try
            {
                var recipients = GetRecipientsAddresses(this.MessageRecipients, context);
                // Also reached when every entry fails to resolve, because unparseable addresses
                // and ids are skipped without error.
                if (recipients.Count == 0)
                {
                    return new TaskActionResult(Messages.MessageRecipientsNotFound, false);
                }
                var templatesReference = new MessageTemplateReference(context.Connection);
                var template = templatesReference.Find(this.MessageTemplateId);
                if (template == null)
                {
                    // The exception is built but not thrown, so the current Environment.StackTrace
                    // is passed in to give administrators a usable trace.
                    NotifyAboutException(new MessageTemplateNotFoundException(Environment.StackTrace), context);
                    return new TaskActionResult(Messages.MessageTemplateNotFound, false);
                }
                // The sender is the connection's DOCs mail account, and the body type follows the
                // template's format type.
                using (var mailMessage = new MailMessage((Account)context.Connection.Mail.DOCsAccount) { BodyType = (MailBodyType)template.FormatType })
                {
                    // Formatting errors do not stop the send; they come back alongside the text
                    // and are only logged.
                    var (subject, formattingExceptionsSubject) = template.FormatHeaderWithExceptionsFixation(context);
                    var (body, formattingExceptionsBody) = template.FormatBodyWithExceptionsFixation(context);
                    mailMessage.Subject = subject;
                    mailMessage.Body = body;

                    if (formattingExceptionsSubject.Count > 0 || formattingExceptionsBody.Count > 0)
                    {
                        WriteToLogFormattingExceptions(formattingExceptionsSubject.Concat(formattingExceptionsBody));
                    }

                    if (this.AttachObject && context.ReferenceObject != null)
                    {
                        mailMessage.Attachments.Add(new ObjectAttachment(context.ReferenceObject));
                    }
                    // Throws an AggregateException if either delivery fails, which the catch below
                    // logs and reports.
                    SendMessageToAddresses(mailMessage, recipients);
                    return new TaskActionResult(String.Empty, true);
                }
            }
            catch (Exception ex)
            {
                // InitLogFile supplies the log file name that the failure text shows next to the
                // entry assembly name.
                string logFileName = LogWriterLight.Instance.InitLogFile();
                LogWriterLight.Instance.WriteToLogFile(ex.ToStringCustom(), "SendMessageServerTaskAction");
                NotifyAboutException(ex, context);
                return new TaskActionResult(string.Format(Texts.ExceptionInSideProcessError, ex.Message, Assembly.GetEntryAssembly()?.GetName().Name, logFileName), false);
            }
        }

        /// <summary>
        /// Only notifies: it returns quietly when there is nothing to send, and logs its own
        /// failures instead of throwing them back into Execute.
        /// </summary>
        private void NotifyAboutException(Exception exception, MacroContext context)
        {
            if (exception == null || context == null || this.Administrators.IsNullOrEmpty())
            {
                return; // Не указан администратор, которого следует известить об ошибке
            }
            try
            {
                var adminRecipients = GetRecipientsAddresses(this.Administrators, context);
                if (adminRecipients.Count == 0)
                {
                    return;// Не удалось разрешить получателей письма
                }
                using (var mailMessage = new MailMessage((Account)context.Connection.Mail.DOCsAccount))
                {
                    mailMessage.BodyType = MailBodyType.Text;
                    mailMessage.Subject = Texts.ErrorSendingMailWhenRaisingServerEvent;
                    // The handler's name and Guid are included only when the change arguments
                    // expose a server event handler.
                    var text = context.ModelChangedArgs is IServerEventHandlerProvider handlerProvider
                        ? string.Format(Texts.ExceptionSendingMailWhenRaisingServerEvent, handlerProvider.ServerEventHandler.Name, handlerProvider.ServerEventHandler.Guid)
                        : Texts.ErrorSendingMailWhenRaisingServerEvent;
                    mailMessage.Body = $"{text}:\r\n{ExceptionHelper.ToStringCustom(exception)}";

                    SendMessageToAddresses(mailMessage, adminRecipients);
                }
            }
            catch (Exception ex)
            {
                LogWriterLight.Instance.WriteToLogFile(ex.ToStringCustom(), "NotifyAboutExceptionServerTaskAction");
            }
        }

        /// <summary>
        /// Keeps the first FormulaReplacerNotFoundException and the distinct remaining exceptions,
        /// so three missing-replacer errors plus one other are logged as an aggregate of two.
        /// </summary>
        private static void WriteToLogFormattingExceptions(IEnumerable<Exception> formattingExceptions)
        {
            if (!formattingExceptions.Any())
            {
                return;
            }

            var sorted = formattingExceptions.Where(e => e is FormulaReplacerNotFoundException);
            var sortedException = new AggregateException(sorted.Take(1).Concat(formattingExceptions.Except(sorted)));
            LogWriterLight.Instance.WriteToLogFile(sortedException.ToStringCustom(), "FormattingMessagesServerTaskAction");
        }

        /// <summary>
        /// The message itself goes to MailUser entries, and a second message built from it goes to
        /// EMailAddress entries; To is cleared first so no earlier recipient remains.
        /// </summary>
        private static void SendMessageToAddresses(MailMessage message, IEnumerable<MailAddress> addresses)
        {
            if (message == null || addresses.IsNullOrEmpty())
            {
                return;
            }
            message.To.Clear();

            var exceptions = new List<Exception>(2);

            var mailUserAdresses = addresses.Where(a => a is MailUser);
            if (mailUserAdresses.Any())
            {
                foreach (var address in mailUserAdresses)
                {
                    message.To.Add(address);
                }
                exceptions.Add(SendMessageOrGetException(message));
            }

            var emailAdresses = addresses.Where(a => a is EMailAddress);
            if (emailAdresses.Any())
            {
                // The new message has its To cleared, so only external addresses receive this
                // copy.
                using (var mailSender = new MailMessage(message))
                {
                    mailSender.To.Clear();
                    foreach (var address in emailAdresses)
                    {
                        mailSender.To.Add(address);
                    }
                    exceptions.Add(SendMessageOrGetException(mailSender));
                }
            }

            // A successful send records null, so the entries left afterwards are the failures.
            exceptions.RemoveByCondition(e => e == null);

            Exception SendMessageOrGetException(MailMessage mailMessage)
            {
                try
                {
                    mailMessage.Send();
                    return null;
                }
                catch (Exception ex)
                {
                    return ex;
                }
            }

            // The second send is attempted even if the first failed, and both failures are raised
            // together.
            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        }

        /// <summary>
        /// Each recipient type is resolved in its own group, and an unknown type throws
        /// NotImplementedException. Afterwards a MailUser in EMail or Default mode with a nonempty
        /// Email gains an EMailAddress, and in EMail mode the MailUser itself is removed; a Default
        /// user therefore receives both an internal message and an e-mail. Duplicates are removed
        /// at the end.
        /// </summary>
        private static List<MailAddress> GetRecipientsAddresses(IReadOnlyCollection<MessageRecipient> recipients, MacroContext context)
        {
            if (recipients.IsNullOrEmpty())
            {
                return new List<MailAddress>();
            }
            var addresses = new List<MailAddress>();

            var groupedRecipients = recipients.GroupBy(r => r.RecipientType).ToList();
            foreach (var g in groupedRecipients)
            {
                switch (g.Key)
                {
                    case MessageRecipientType.Email:
                        foreach (var recipient in g)
                        {
                            try
                            {
                                // If the address cannot be constructed, that entry is skipped.
                                addresses.Add(new EMailAddress(recipient.Value));
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                        break;

                    case MessageRecipientType.User:
                        addresses.AddRange(GetUserMailAddresses(g.Select(r => r.Value), context));
                        break;

                    case MessageRecipientType.Formula:
                        addresses.AddRange(g.SelectMany(f => GetMailAddressesFromMacro(f.Value, context)));
                        break;

                    default:
                        throw new NotImplementedException(g.Key.EnumToString());
                }
            }

            // Copied to an array because the loop adds to and removes from addresses.
            var addressesegments = addresses.OfType<MailUser>().ToArray();
            foreach (var address in addressesegments)
            {
                var user = address.User;
                if (user.MailSendMode == MailSendMode.EMail || user.MailSendMode == MailSendMode.Default)
                {
                    if (!string.IsNullOrEmpty(user.Email))
                    {
                        addresses.Add(new EMailAddress(user.Email));
                    }
                }
                if (user.MailSendMode == MailSendMode.EMail)
                {
                    addresses.Remove(address);
                }
            }

            // The comparer makes an address reached through several recipients appear only once.
            return addresses.Distinct(MailAddressComparer.Instance).ToList();
        }

        /// <summary>
        /// Lazy iterator: the lookup and id parsing run only when AddRange enumerates it, so a
        /// missing Users reference surfaces there. Ids that are not integers are skipped, and
        /// groups expand to their users through GetAllInternalUsers(false).
        /// </summary>
        private static IEnumerable<MailAddress> GetUserMailAddresses(IEnumerable<string> userIds, MacroContext context)
        {
            var usersReference = context.Connection.ReferenceCatalog.Find(SystemParameterGroups.Users)?.CreateReference()
                ?? throw new InvalidOperationException("Reference Users not found");

            var ids = new List<int>(userIds.Count());
            foreach (var userId in userIds)
            {
                if (int.TryParse(userId, out int id))
                {
                    ids.Add(id);
                }
            }
            foreach (UserReferenceObject userOrGroup in usersReference.Find(ids).OfType<UserReferenceObject>())
            {
                if (userOrGroup.IsGroup)
                {
                    foreach (var user in userOrGroup.GetAllInternalUsers(false))
                    {
                        yield return new MailUser(user);
                    }
                }
                else if (userOrGroup.IsUser)
                {
                    yield return new MailUser(userOrGroup as User);
                }
            }
        }

        /// <summary>
        /// A User result gives one MailUser and a string gives one EMailAddress; a sequence of
        /// ReferenceObject gives its User items and a sequence of strings gives one address each.
        /// Null or any other result gives an empty list. An evaluation error is logged, and the
        /// returned result is still examined.
        /// </summary>
        private static List<MailAddress> GetMailAddressesFromMacro(string formula, MacroContext context)
        {
            var addresses = new List<MailAddress>();

            var (result, exception) = MessageTemplate.CalculateWithExceptionFixation(formula, context);
            if (exception != null)
            {
                LogWriterLight.Instance.WriteToLogFile(exception.ToStringCustom(), "GetMailAddressesFromMacroServerTaskAction");
            }

            if (result == null)
            {
                return addresses;
            }
            var resultType = result.GetType();
            if (typeof(User).IsAssignableFrom(resultType))
            {
                addresses.Add(new MailUser((User)result));
                return addresses;
            }
            if (resultType == typeof(string))
            {
                try
                {
                    addresses.Add(new EMailAddress((string)result));
                }
                catch
                {
                    // ignored
                }
                return addresses;
            }

            Type enumerableType = GetEnumerableType(resultType);
            if (enumerableType == null)
            {
                return addresses;
            }

            if (typeof(ReferenceObject).IsAssignableFrom(enumerableType))
            {
                // The cast relies on IEnumerable covariance, and OfType keeps only the items that
                // are users.
                foreach (var user in ((IEnumerable<ReferenceObject>)result).OfType<User>())
                {
                    addresses.Add(new MailUser(user));
                }
            }
            else if (enumerableType == typeof(string))
            {
                foreach (var mailAddress in ((IEnumerable<string>)result))
                {
                    try
                    {
                        addresses.Add(new EMailAddress(mailAddress));
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            return addresses;
        }

        /// <summary>
        /// Returns T from the first IEnumerable&lt;T&gt; interface that the type implements, or
        /// null if there is none. Strings are handled before this is called, since they would
        /// otherwise report char.
        /// </summary>
        private static Type GetEnumerableType(Type type)
        {
            foreach (var intType in type.GetInterfaces())
            {
                if (intType.IsGenericType && intType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    return intType.GetGenericArguments()[0];
                }
            }
            return null;
        }
        /// <summary>
        /// Two nulls are equal and a null never equals an address. Otherwise equality comes from
        /// MailAddress's IComparable, and hashing from its ToString text.
        /// </summary>
        private class MailAddressComparer : IEqualityComparer<MailAddress>
        {
            private static MailAddressComparer _instance;
            /// <summary>
            /// A single instance is created on first use and then reused.
            /// </summary>
            public static MailAddressComparer Instance => _instance ?? (_instance = new MailAddressComparer());

            public bool Equals(MailAddress x, MailAddress y)
            {
                if (x == null && y == null)
                {
                    return true;
                }
                else if (x == null || y == null)
                {
                    return false;
                }
                return ((IComparable)x).CompareTo(y) == 0;
            }

            public int GetHashCode(MailAddress obj)
            {
                if (obj == null)
                {
                    return 0;
                }
                return obj.ToString().GetHashCode();
            }
        }
    }
}
