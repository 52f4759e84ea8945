/*
 * Event data for changed mail tasks that loads those tasks lazily. The map's keys are matched
 * against account ids and its values are used as task global ids. GetTasks queries each DOCs
 * account once with an IsOneOf filter on GlobalId and merges all results into one cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Mail
{
	public class TaskChangedEventArgs : EventArgs
	{
		//ID аккаунтов ObjectId писем
		private readonly ServerConnection _connection;
		private readonly Dictionary<int, List<int>> _taskIds;
		private bool _tasksLoaded;
		private readonly object _syncRoot = new();
		private readonly List<MailTask> _allTasks = new();
		
		internal TaskChangedEventArgs(ServerConnection connection, Dictionary<int, List<int>> taskIds)
		{
			_taskIds = taskIds;
			_connection = connection;
		}
		
		public List<MailTask> GetTasks()
		{
			// The flag is checked both outside and inside the lock, so concurrent callers trigger
			// only one load. Accounts that are not found, or are not DOCsAccount, are skipped, and
			// their tasks are missing from the result.
			if (!_tasksLoaded)
			{
				lock (_syncRoot)
				{
					if (!_tasksLoaded)
					{
						foreach (var pair in _taskIds)
						{
							if (_connection.Mail.Accounts.FirstOrDefault(a => a.Id == pair.Key) is not DOCsAccount account)
								continue;

							var settings = new TaskLoadSettings();
							var filter = new Filter(account.Connection);
							var term = new MailTerm(MailItemFields.GlobalId, ComparisonOperator.IsOneOf, pair.Value);
							filter.Terms.Add(term);
							settings.Filter = filter;
							var tasks = account.GetTasks(settings);
							_allTasks.AddRange(tasks);
						}
						_tasksLoaded = true;
					}
				}
			}

			// Every call returns the same list instance, so a caller that modifies it changes the
			// cached result for everyone.
			return _allTasks;
		}
	}
}
