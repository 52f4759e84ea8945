/*
 * Wraps a task folder of a DOCs account, or the virtual folder whose guid is MailTaskFolder and
 * which stands for all of the account's tasks. For the virtual folder, tasks come from the
 * account, the name from the Tasks resource text and the icon from the small task icon. It has no
 * folder object, so GetId gives 0. Other guids are looked up in the account's task folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Icons;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	public class TaskSettingFolder : IMailFolder
	{
		public static readonly Guid MailTaskFolder = new Guid("1C22F2BE-D013-4388-9169-CE942F936D8C");

		private TaskFolder _taskFolder;
		private ServerConnection _connection;
		private Guid _folderGuid;
		private DOCsAccount _account;

		public TaskSettingFolder(ServerConnection connection, Guid folderGuid, Account account)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			_connection = connection;
			_folderGuid = folderGuid;
			// The account must be a DOCsAccount or null; any other account kind makes this cast
			// throw InvalidCastException.
			_account = (DOCsAccount)account;
		}

		public int GetId()
		{
			return GetMailItemFolder()?.Id ?? 0;
		}

		public Guid Guid => _folderGuid;

		public bool IsVirtual => _folderGuid == MailTaskFolder;

		public IEnumerable<MailItem> GetMailItems(Filter filter = null)
		{
			// A guid with no matching task folder yields no tasks.
			return IsVirtual ? _account.GetTasks(new TaskLoadSettings { Filter = filter })
				: _account.TaskFolders.Find(_folderGuid)?.GetTasks(new TaskLoadSettings { Filter = filter }) ?? Enumerable.Empty<MailItem>();
		}

		public string GetFolderName()
		{
			return IsVirtual ? Strings.Texts.Tasks : GetMailItemFolder()?.Name ?? String.Empty;
		}

		public MailItemFolder GetMailItemFolder()
		{
			if (IsVirtual)
			{
				return null;
			}

			return _taskFolder ?? (_taskFolder = _account.TaskFolders.FirstOrDefault(folder => folder.Guid == _folderGuid));
		}

		public IconImage GetIcon()
		{
			if (IsVirtual)
			{
				return (IconImage)Icons.Task_small;
			}

			return GetMailItemFolder()?.Icon;
		}
	}
}
