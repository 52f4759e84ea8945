/*
 * Appointment backed by a mail message or task. It holds the MailItem until Release, which keeps
 * only the global id, the account guid and the task flag. After that, GetCoreObject looks the item
 * up again through the setting's account, or through the connection's accounts when that account
 * differs, and returns null when none matches.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Mail;

namespace SelroLia.DOCs.Model.Scheduler.Entities
{
	public class MailAppointment : CalendarAppointmentWithParameters
	{
		private MailItem _mailItem;
		private Int32 _globalId;
		private readonly Int32 _folderId;
		private Guid _accountGuid;

		public MailAppointment(MailItem mailItem, Int32 folderId, CalendarCategorySettingBase categorySetting)
			: base(categorySetting)
		{
			if (mailItem == null)
			{
				throw new ArgumentNullException(nameof(mailItem));
			}

			_mailItem = mailItem;
			_folderId = folderId;
		}

		public Boolean IsTask { get; private set; }

		public override object GetCoreObject()
		{
			if (_mailItem != null) return _mailItem;

			var account = ((CalendarMailFolderSetting)Setting).GetAccount();
			if (account == null || account.Guid != _accountGuid)
			{
				account = Setting.Connection.Mail.Accounts.FirstOrDefault(a => a.Guid == _accountGuid);
				if (account is null) return null;
			}

			if (IsTask)
			{
				return ((DOCsAccount)account).FindTask(_globalId);
			}

			return account.FindMessage(_globalId, _folderId);
		}

		/// <summary>
		/// A context stored with SetMacroContext wins; otherwise a new one on the setting's
		/// connection is built on each call.
		/// </summary>
		public override MacroContext GetMacroContext()
		{
			return (base.GetMacroContext() ?? new MacroContext(Setting.Connection));
		}

		public override void Release()
		{
			base.Release();
			_globalId = _mailItem.GlobalId;
			_accountGuid = _mailItem.Account.Guid;
			IsTask = _mailItem.IsTask;
			_mailItem = null;
		}
	}
}
