/*
 * Runs scheduled SQL Server maintenance on a background thread-pool thread, once per run on days
 * enabled in the config, at its configured time of day. Start computes the first run time and
 * queues TaskThread, which sleeps until that time, runs the selected tasks in one database
 * session, then asks CalcNextRun for the following run. _nextRun is shared between threads under
 * _syncRoot, and DateTime.MinValue there means stopped. Stop clears it and sets stopEvent so a
 * waiting thread wakes and exits.
 */
using System;
using System.Threading;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerConfig;

namespace SelroLia.DOCs.Server
{
	public class TaskExecutor
	{
		public static TaskExecutor Start(DatabaseGateway database, TasksConfig config)
		{
			TaskExecutor result = new TaskExecutor();
			result._database = database;
			result._config = config;
			// Computed before the thread is queued, so the thread never sees the MinValue stop
			// marker on its first check.
			result.CalcNextRun(DateTime.Now, true);
			result._database.CommandTimeout = 36000;

			// For any other server type, or when CanRun is false, no thread runs, but the returned
			// executor can still be stopped.
			if (database.DatabaseServer == DatabaseServerType.SqlServer && config.CanRun)
				ThreadPool.QueueUserWorkItem(result.TaskThread);

			return result;
		}

		public void Stop()
		{
			lock (_syncRoot)
			{
				// Cleared before signalling so the woken thread reads the stop marker instead of
				// waiting again.
				_nextRun = DateTime.MinValue;
			}

			stopEvent.Set();
		}

		private void CalcNextRun(DateTime lastRun, bool start = false)
		{
			lock (_syncRoot)
			{
				// After Stop, a run that finishes must not reschedule and overwrite the stop
				// marker.
				if (!start && _nextRun == DateTime.MinValue)
					return;

				_nextRun = new DateTime(lastRun.Year, lastRun.Month, lastRun.Day, _config.TimeOfDay.Hour, _config.TimeOfDay.Minute, _config.TimeOfDay.Second);

				// Only at start can today's time be kept. After a run, the search always moves on
				// at least one day.
				if (start && _nextRun > DateTime.Now && _config[_nextRun.DayOfWeek])
					return;

				int count = 0;

				// Steps up to seven days to the next enabled weekday, e.g. last run Monday, only
				// Wednesday enabled: Tuesday is skipped and Wednesday is chosen. With no day
				// enabled it ends seven days later.
				do
				{
					_nextRun = _nextRun.AddDays(1);

					if (_config[_nextRun.DayOfWeek])
						break;
				} while (++count < 7);
			}
		}

		private void TaskThread(Object state)
		{
			try
			{
				for (; ; )
				{
					TimeSpan delay = new TimeSpan();

					lock (_syncRoot)
					{
						if (_nextRun == DateTime.MinValue)
							return;

						delay = _nextRun - DateTime.Now;
					}

					if (delay.Ticks > 0L)
					{
						// Waits at most 15 minutes, so the remaining delay is recomputed against
						// the clock at least that often.
						TimeSpan timeout = delay > _maxWaitTime ? _maxWaitTime : delay;
						stopEvent.WaitOne(timeout);
					}
					else
					{
						// Taken before the tasks run, so a run that goes past midnight still
						// schedules from the day it started.
						DateTime lastRun = DateTime.Now;

						try
						{
							// The tasks run in this fixed order, and each one logs its own failure
							// so the later tasks still run.
							using (new DatabaseSession(_database))
							{
								if (_config.Tasks.HasFlag(TaskType.RefreshAccesses))
									RefreshAccesses();

								if (_config.Tasks.HasFlag(TaskType.RegenerateIndexes))
									RegenerateIndexes();

								if (_config.Tasks.HasFlag(TaskType.GatherStatistics) && !String.IsNullOrEmpty(_config.BackupPath))
									GatherStatistics(_config.BackupPath);

								if (_config.Tasks.HasFlag(TaskType.Shrink))
									Shrink();

								if (_config.Tasks.HasFlag(TaskType.Backup) && !String.IsNullOrEmpty(_config.BackupPath))
									Backup();
							}
						}
						catch (Exception exc)
						{
							ApplicationServerService.NLog.Error(exc);
						}

						CalcNextRun(lastRun);
					}
				}
			}
			catch (Exception exc)
			{
				ApplicationServerService.NLog.Error(exc);
			}
		}

		private void GatherStatistics(string path)
		{
			try
			{
				DatabaseToolkit.DatabaseToolkit.CollectDatabaseStatisticsToFile(_database, _database.DatabaseName, path);
			}
			catch (Exception exc)
			{
				ApplicationServerService.NLog.Error(Server.Properties.Resources.IndexRegenerationError + ": " + exc.Message);
			}
		}

		private void DisableUnusedIndexes()
		{
			try
			{
				DatabaseToolkit.DatabaseToolkit.DisableIneffectiveIndexes(_database, _database.DatabaseName, true);
			}
			catch (Exception exc)
			{
				ApplicationServerService.NLog.Error(Server.Properties.Resources.IndexRegenerationError + ": " + exc.Message);
			}
		}

		private void RegenerateIndexes()
		{
			try
			{
				_database.ExecuteNonQuery(Repository.GetQuery(DatabaseServerType.SqlServer, "Setup.RegenerateIndexes", _database.DatabaseName), 1800);
			}
			catch (Exception exc)
			{
				ApplicationServerService.NLog.Error(Server.Properties.Resources.IndexRegenerationError + ": " + exc.Message);
			}
		}

		private void RefreshAccesses()
		{
			try
			{
				_database.ExecuteNonQuery("EXEC accessCache_RefreshCache", 36000);
			}
			catch (Exception exc)
			{
				ApplicationServerService.NLog.Error(Server.Properties.Resources.RefreshAccessesError + ": " + exc.Message);
			}
		}

		private void Shrink()
		{
			try
			{
				_database.ExecuteNonQuery(Repository.GetQuery(DatabaseServerType.SqlServer, "Setup.ShrinkDatabase", _database.DatabaseName), 36000);
			}
			catch (Exception exc)
			{
				ApplicationServerService.NLog.Error(Server.Properties.Resources.ShrinkError + ": " + exc.Message);
			}
		}

		private void Backup()
		{
			try
			{
				// Trailing backslashes are trimmed from the path before it is put into the backup
				// query.
				_database.ExecuteNonQuery(Repository.GetQuery(DatabaseServerType.SqlServer, "Setup.CreateBackup", _config.BackupPath.TrimEnd(new char[] { '\\' }), _database.DatabaseName), 36000);
			}
			catch (Exception exc)
			{
				ApplicationServerService.NLog.Error(Server.Properties.Resources.BackupError + ": " + exc.Message);
			}
		}

		private DatabaseGateway _database;
		private TasksConfig _config;

		/// <summary>
		/// MinValue is also the value before Start calls CalcNextRun.
		/// </summary>
		private DateTime _nextRun = DateTime.MinValue;
		private object _syncRoot = new object();
		private TimeSpan _maxWaitTime = TimeSpan.FromMinutes(15);

		ManualResetEvent stopEvent = new ManualResetEvent(false);
	}
}
