/*
 * Extension methods that turn mail task priority and status values into display captions from the
 * string resources, and that build hyperlinks to a mail task. The four hyperlink methods differ
 * only in the command passed to UrlGenerator (properties window or reference window) and in being
 * synchronous or asynchronous. All of them pass the connection of the task's account and the
 * task's GlobalId as the mailTaskId argument.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	public static class MailTaskExtensions
    {
		public static string GetCaption(this MailTaskPriority priority)
		{
			switch (priority)
			{
				case MailTaskPriority.Low:		return Texts.MessageObjectLowImportanceText;
				case MailTaskPriority.Normal:	return Texts.MessageObjectStandartImportanceText;
				case MailTaskPriority.Hight:	return Texts.MessageObjectHighImportanceText;
				// Any priority not listed, such as a value cast from an undefined number, yields
				// null instead of throwing.
				default: return null;
			}
		}

		public static string GetCaption(this MailTaskStatus status)
		{
			switch (status)
			{
				case MailTaskStatus.New:        return Texts.NewTaskStatusText;
				case MailTaskStatus.InProgress: return Texts.InProgressTaskStatusText;
				case MailTaskStatus.Suspended:  return Texts.SuspendedTaskStatusText;
				case MailTaskStatus.Completed:  return Texts.CompletedTaskStatusText;
				case MailTaskStatus.Canceled:   return Texts.CanceledTaskStatusText;
				case MailTaskStatus.Rejected:   return Texts.RejectedTaskStatusText;
				// An unlisted status yields null, just as for priorities.
				default: return null;
			}
		}

		public static string GetPropertyHyperlink(this MailTask mailTask, string serverAddress = null)
		{
			// Checking here makes a null task fail with ArgumentNullException, before
			// mailTask.Account is ever read.
			if (mailTask is null)
				throw new ArgumentNullException(nameof(mailTask));
			
			return UrlGenerator.GetHyperlink(mailTask.Account.Connection, "OpenPropertiesInNewWindow", $"mailTaskId={mailTask.GlobalId}",
				serverAddress);
		}

		public static ValueTask<string> GetPropertyHyperlinkAsync(this MailTask mailTask, string serverAddress = null,
		  CancellationToken token = default)
		{
			if (mailTask is null)
				throw new ArgumentNullException(nameof(mailTask));
			
			// serverAddress is forwarded unchanged, null included, and the token goes to
			// UrlGenerator so the async lookup can be cancelled.
			return UrlGenerator.GetHyperlinkAsync(mailTask.Account.Connection, "OpenPropertiesInNewWindow", $"mailTaskId={mailTask.GlobalId}",
				serverAddress, token);
		}
			
		public static string GetHyperlink(this MailTask mailTask, string serverAddress = null)
		{
			if (mailTask is null)
				throw new ArgumentNullException(nameof(mailTask));

			return UrlGenerator.GetHyperlink(mailTask.Account.Connection, "OpenReferenceWindow", $"mailTaskId={mailTask.GlobalId}",
				serverAddress);
		}

		public static ValueTask<string> GetHyperlinkAsync(this MailTask mailTask, string serverAddress = null,
		  CancellationToken token = default)
		{
			if (mailTask is null)
				throw new ArgumentNullException(nameof(mailTask));

			return UrlGenerator.GetHyperlinkAsync(mailTask.Account.Connection, "OpenReferenceWindow", $"mailTaskId={mailTask.GlobalId}",
				serverAddress, token);
		}
	}
}
