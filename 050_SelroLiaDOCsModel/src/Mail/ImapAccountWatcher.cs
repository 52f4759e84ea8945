/*
 * Holds empty virtual hooks that a subclass can override to follow the checking of an IMAP
 * account: a folder check starting and stopping, removal of unused message UIDs, unread sync,
 * loading starting with a message count, all folders checked, and login status changes.
 */
using SelroLia.DOCs.Common.Mail;
using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
	public class ImapAccountWatcher
	{
		public ImapAccountWatcher()
		{
		}

		protected internal virtual void CheckFolderMessagesStart(MailFolder folder)
		{
		}

		protected internal virtual void CheckFolderMessagesStop(MailFolder folder)
		{
		}

		protected internal virtual void CheckFolderMessagesDeleteUnused(MailFolder folder, int[] uids)
		{
		}

		protected internal virtual void CheckFolderMessagesSyncUnread(MailFolder folder, MailUpdateProvider updateProvider)
		{
		}

		protected internal virtual void CheckFolderMessagesStartLoad(MailFolder folder, int allMessagesCount)
		{
		}

		protected internal virtual void FoldersChecked(ImapAccount account)
		{
		}

		protected internal virtual void LoginStatusChanged(ImapAccount account)
		{
		}
	}
}
