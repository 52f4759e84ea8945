/*
 * Reminder attached to a mail message or task, identified by the item's global id and its account
 * owner's id. It is built either from a live MailItem, which is cached, or from stored data, in
 * which case the item is found on first read of Object. GetData writes both ids back for storage.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail.Reminders
{
	public class MailItemReminder : Reminder
	{
		internal MailItemReminder(ServerConnection connection, Data.Mail.MailItemReminderData data) : base(connection, data)
		{
			_mailItemId = data.MailItemID;
			_mailItemOwnerId = data.OwnerId;
		}

		/// <summary>
		/// Returns the cached item, else searches: owner id 0 selects the DOCs account, any other
		/// id the first account with that OwnerId.
		/// </summary>
		public override object Object
		{
			get
			{
				if (_mailItem != null)
					return _mailItem;

				var account = _mailItemOwnerId == 0 ? Connection.Mail.DOCsAccount :
					Connection.Mail.Accounts.FirstOrDefault(a => a.OwnerId == _mailItemOwnerId);

				if (account != null)
				{
					_mailItem = account.FindMessage(_mailItemId);

					// When no message matches, tasks are searched too, but only if the account is
					// a DOCsAccount.
					if (_mailItem == null)
						_mailItem = (account as DOCsAccount)?.FindTask(_mailItemId);
				}

				// A missing item yields a formatted message instead of the item; that result is
				// not cached, so each read searches again.
				return _mailItem == null ? string.Format(Texts.MailItemNotFound, _mailItemId) : (object)_mailItem;
			}
		}

		public MailItemReminder(ServerConnection connection, MailItem mailItem) : base(connection)
		{
			_mailItemId = mailItem.GlobalId;
			_mailItem = mailItem;
			_mailItemOwnerId = mailItem.Account.OwnerId;
		}

		protected override Data.Mail.ReminderData GetData() =>
			new Data.Mail.MailItemReminderData
			{
				Id = Id,
				Date = Date,
				Text = Text,
				MailItemID = _mailItemId,
				OwnerId = _mailItemOwnerId
			};

		private readonly int _mailItemId;
		private readonly int _mailItemOwnerId;
		private MailItem _mailItem;
	}
}
