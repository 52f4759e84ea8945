/*
 * Event data for a new mail task. The sender is built from the task's sender id, and GetTask
 * resolves the full task once from the matching DOCs account, caching the result under a lock.
 */
using System.Linq;
using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
	public class NewTaskEventArgs : NewMailItemEventArgs
	{
		private MailAddress _from;
		private MailTask _task;

		private readonly object _syncRoot = new object();
		private int _accountId = 0;
		
		internal NewTaskEventArgs(ServerConnection connection, Data.Mail.MailTask taskData) : base(connection, taskData)
		{
			_from = new MailUser(connection, taskData.SenderId);
			_accountId = taskData.AccountId;
		}

		public override MailAddress From => _from;

		public MailTask GetTask()
		{
			lock (_syncRoot)
			{
				// If the account is missing or is not a DOCsAccount, or the task is not found, _id
				// is negated so the lookup is never repeated.
				if (_task == null && _id > 0)
				{
					var account = Connection.Mail.Accounts.FirstOrDefault(a => a.Id == _accountId) as DOCsAccount;
					if (account is not null)
					{
						_task = account.FindTask(_id);
					}
					
					if (_task == null)
						_id = -_id;
				}
			}

			return _task;
		}
	}
}
