/*
 * Wraps one mail folder of an account, identified by guid, and finds the folder object only when
 * it is first needed. Id, name and icon fall back to 0, an empty string and null when no account
 * is set or no folder in it has the guid. GetMailItems returns no items in those cases, and also
 * when the folder is not a MailFolder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	public class MailSettingFolder : IMailFolder
	{
		private ServerConnection _connection;
		private Guid _folderGuid;
		private Account _account;
		private MailItemFolder _mailFolderItem;

		public MailSettingFolder(ServerConnection connection, Guid folderGuid, Account account)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			_connection = connection;
			_folderGuid = folderGuid;
			_account = account;
		}

		public int GetId()
		{
			return GetMailItemFolder()?.Id ?? 0;
		}

		public Guid Guid => _folderGuid;

		public string GetFolderName()
		{
			return GetMailItemFolder()?.Name ?? String.Empty;
		}

		public IconImage GetIcon()
		{
			return GetMailItemFolder()?.Icon;
		}

		public MailItemFolder GetMailItemFolder()
		{
			// The cached folder is reused while its guid matches the folder guid, which only the
			// constructor sets.
			if (_mailFolderItem != null && _mailFolderItem.Guid == _folderGuid)
			{
				return _mailFolderItem;
			}

			if (_account == null)
			{
				return null;
			}

			return _mailFolderItem ?? (_mailFolderItem = _account.Folders.FirstOrDefault(folder => folder.Guid == _folderGuid));
		}

		public IEnumerable<MailItem> GetMailItems(Filter filter = null)
		{
			if (_account == null)
			{
				return Enumerable.Empty<MailItem>();
			}

			if (GetMailItemFolder() is not MailFolder folder)
			{
				return Enumerable.Empty<MailItem>();
			}

			return folder.GetMessages(new MessageLoadSettings { Filter = filter });
		}
	}
}
