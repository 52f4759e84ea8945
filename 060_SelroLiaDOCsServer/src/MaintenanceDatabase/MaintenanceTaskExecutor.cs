/*
 * Runs a list of database maintenance tasks on a daily schedule in a thread-pool work item. Start
 * builds the tasks and computes the first run, and it queues the loop only if the config allows
 * running and the server type is known. The loop waits until the next run, runs every task inside
 * one database session, and then schedules the next enabled weekday. The field _nextRun is guarded
 * by _syncRoot and also serves as the stop signal, where DateTime.MinValue means stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.Server.MaintenanceDatabase
{
	public class MaintenanceTaskExecutor : IDisposable
	{
		private static readonly global::NLog.Logger _logger = NLogHelper.Log;
		private readonly object _syncRoot = new object();
		private readonly TimeSpan _maxWaitTime = TimeSpan.FromMinutes(15);

		private ManualResetEvent _manualResetEvent = new ManualResetEvent(false);
		private DatabaseGateway _database;
		private TasksConfig _config;
		private List<MaintenanceTask> _maintenanceTasks;
		private DateTime _nextRun = DateTime.MinValue;
		private bool _alreadyDisposed;

		#region Методы

		public static MaintenanceTaskExecutor Start(DatabaseGateway database, TasksConfig config)
		{
			_logger.Info(config);

			MaintenanceTaskExecutor instance = new MaintenanceTaskExecutor()
			{
				_database = database,
				_config = config,
				_maintenanceTasks = MaintenanceTaskFactory.Create(database, _logger, config)
			};

			instance.CalcNextRun(DateTime.Now, true);
			instance._database.CommandTimeout = 36000;

			if (config.CanRun && database.DatabaseServer != DatabaseServerType.Unknown)
			{
				ThreadPool.QueueUserWorkItem(instance.MaintenanceTaskThread);
			}

			return instance;
		}

		public void Stop()
		{
			lock (_syncRoot)
			{
				_nextRun = DateTime.MinValue;
			}

			_manualResetEvent.Set();
		}

		/// <summary>
		/// Sets the configured time on the date of lastRun, then moves ahead one day at a time
		/// until it reaches an enabled weekday. At start, a time still ahead on an enabled day is
		/// kept. For example, with OverAll, starting at 01:00 gives 02:00 that day, but starting at
		/// 03:00 gives 02:00 on the next enabled day. If no weekday is enabled, the result is seven
		/// days later.
		/// </summary>
		private void CalcNextRun(DateTime lastRun, bool start = false)
		{
			lock (_syncRoot)
			{
				if (_config.Tasks == TaskType.OverAll)
				{
					_nextRun = new DateTime(lastRun.Year, lastRun.Month, lastRun.Day, 2, 0, 0);
				}
				else
				{
					DateTime dateTime = _config.TimeOfDay;
					_nextRun = new DateTime(lastRun.Year, lastRun.Month, lastRun.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
				}

				if (start && _nextRun > DateTime.Now)
				{
					if (_config[_nextRun.DayOfWeek])
					{
						return;
					}
				}

				for (int i = 0; i < 7; ++i)
				{
					_nextRun = _nextRun.AddDays(1);

					if (_config[_nextRun.DayOfWeek])
					{
						break;
					}
				}
			}
		}

		private void MaintenanceTaskThread(object state)
		{
			try
			{
				while (true)
				{
					TimeSpan timeSpan;

					lock (_syncRoot)
					{
						if (_nextRun == DateTime.MinValue)
						{
							return;
						}

						timeSpan = _nextRun - DateTime.Now;
					}

					if (timeSpan.Ticks > 0)
					{
						TimeSpan maxWait = timeSpan > _maxWaitTime ? _maxWaitTime : timeSpan;
						// Set ends this wait early so Stop takes effect, and the cap makes the
						// loop recheck the clock at least every fifteen minutes.
						_manualResetEvent.WaitOne(maxWait);
					}
					else
					{
						DateTime now = DateTime.Now;

						try
						{
							using (new DatabaseSession(_database))
							{
								_maintenanceTasks.ForEach
								(
									t => t.RunTask()
								);
							}
						}
						catch (Exception e)
						{
							_logger.Error(e);
						}

						lock (_syncRoot)
						{
							// Checked again so that a Stop made during the run is not overwritten
							// by a new schedule.
							if (_nextRun == DateTime.MinValue)
							{
								return;
							}

							CalcNextRun(now);
						}
					}
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		/// <summary>
		/// Releases the event and the database gateway only once, and later calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_alreadyDisposed)
			{
				if (disposing)
				{
					_manualResetEvent?.Dispose();
					_manualResetEvent = null;
					_database?.Dispose();
					_database = null;
				}

				_alreadyDisposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
