/*
 * Collects start and end records for server tasks and writes them to the server in batches on a
 * background task. Start builds a ProcessLog from the task's action and its event context data,
 * and End builds a ProcessResultLog with the end time and any exception text. Both add their
 * record under a lock and launch Run when no run is pending. Invoke waits half a second, takes a
 * snapshot of both lists, merges each result into the start with the same task Guid, and sends
 * merged starts as "Logs" tables and leftover results as "UpdateLogs" tables. Dispose blocks until
 * the pending run and its Invoke have finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Data.Logging;
using DataLogging = SelroLia.DOCs.Data.Logging;
using ServerTask = SelroLia.DOCs.Model.Notification.ServerTasks.ServerTask;

namespace SelroLia.DOCs.Model.Processes.Logging
{
	internal sealed class ProcessWriteLogManager : IDisposable
	{
		/// <summary>
		/// Window in which Start and End calls pile up before Invoke takes its snapshot, so one
		/// write can carry many records.
		/// </summary>
		private static readonly TimeSpan _delay = TimeSpan.FromMilliseconds(500);

		/// <summary>
		/// Segment size for splitting snapshot records into tables, so each WriteLogs call carries
		/// one segment.
		/// </summary>
		private readonly Int32 _packetSize = 10000;
		/// <summary>
		/// Set by Start or End when it launches Run, and cleared in Run's finally; while it is
		/// non-null, further calls only add records.
		/// </summary>
		private Task _runnedTask;
		/// <summary>
		/// Holds the Invoke task itself, because the task returned by StartNew(Run) completes as
		/// soon as the async void Run reaches its first await.
		/// </summary>
		private Task _invokeTask;
		private readonly List<DataLogging.ProcessLog> _logs = new List<DataLogging.ProcessLog>();
		private readonly List<ProcessResultLog> _resultLogs = new List<ProcessResultLog>();
		/// <summary>
		/// Static, so every instance takes the same lock, although each instance has its own lists.
		/// </summary>
		private static readonly Object _logsLock = new Object();


		public ProcessWriteLogManager(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}


		public ServerConnection Connection { get; }


		public void Start(ServerTask task)
		{
			if (task is null)
			{
				throw new ArgumentNullException(nameof(task));
			}

			// Null for actions that are not process actions; GetEvent then returns Unknown and the
			// context block below is skipped, leaving the Guid fields at their defaults.
			var processTaskAction = task.Action as ProcessesTaskAction;

			var log = new DataLogging.ProcessLog
			{
				Task = task.Guid,
				StartDate = DateTime.UtcNow,
				Event = GetEvent(processTaskAction),
				ThreadId = Environment.CurrentManagedThreadId,
				ThreadCount = (Int32) WorkflowDispatcher.GetThreadCount(),
				TaskCount = WorkflowDispatcher.GetActualTasksCount()
			};

			if (processTaskAction?.Data is EventContextData data)
			{
				// MainProcess starts as the process itself and is replaced below only when the
				// process runs under a parent active action.
				log.Process = log.MainProcess = data.ProcessGuid;
				log.ActiveAction = data.GetActiveActionGuid();
				log.Procedure = data.ProcedureGuid;

				if (data is StateContextData stateContextData)
				{
					log.State = stateContextData.StateGuid;
				}
				else if (data is TransitionContextData transitionContextData)
				{
					log.State = transitionContextData.StateGuid;
					log.Transition = transitionContextData.TransitionGuid;
				}

				// Fills in the parent action and walks up to the outermost process.
				if (data.Process?.StorageParentActiveAction is { } parentActiveAction)
				{
					log.ParentActiveAction = parentActiveAction.Guid;

					SetMainProcess(log, parentActiveAction);
				}
			}

			lock (_logsLock)
			{
				_logs.Add(log);
			}

			if (_runnedTask is null)
			{
				_runnedTask = Task.Factory.StartNew(Run);
			}
		}

		public void End(ServerTask task, Exception exception = null)
		{
			if (task is null)
			{
				throw new ArgumentNullException(nameof(task));
			}

			var log = new ProcessResultLog
			{
				Task = task.Guid,
				EndDate = DateTime.UtcNow,
			};

			// On success Result stays null, so a null Result marks a task that ended without an
			// exception.
			if (exception != null)
			{
				log.Result = ExceptionHelper.ExceptionToString(exception);
			}

			lock (_logsLock)
			{
				_resultLogs.Add(log);
			}

			if (_runnedTask is null)
			{
				_runnedTask = Task.Factory.StartNew(Run);
			}
		}


		// ReSharper disable once SuggestBaseTypeForParameter
		private static DataLogging.ProcessTaskEvent GetEvent(ProcessesTaskAction action)
		{
			// A null action fails every type test and falls through to Unknown.
			if (action is RunProcessTaskAction)
				return DataLogging.ProcessTaskEvent.Run;
			else if (action is ProcessPauseAction)
				return DataLogging.ProcessTaskEvent.Pause;
			else if (action is ProcessResumeAction)
				return DataLogging.ProcessTaskEvent.Resume;
			else if (action is ProcessCompleteAction)
				return DataLogging.ProcessTaskEvent.Complete;
			else if (action is ProcessTerminateAction)
				return DataLogging.ProcessTaskEvent.Terminate;
			else if (action is ExceptionTaskAction)
				return DataLogging.ProcessTaskEvent.Exception;
			else if (action is RaiseEventTaskAction raiseEventTaskAction)
			{
				// A raised event with any other name leaves this branch without returning and is
				// logged as Unknown.
				if (raiseEventTaskAction.EventName == "Enter")
					return DataLogging.ProcessTaskEvent.StateEnter;
				else if (raiseEventTaskAction.EventName == "Exit")
					return DataLogging.ProcessTaskEvent.StateExit;
				else if (raiseEventTaskAction.EventName == "Do")
					return DataLogging.ProcessTaskEvent.Transition;
			}
			else if (action is ChangeProcessAction)
				return DataLogging.ProcessTaskEvent.ChangeProcess;
			else if (action is ChangeProcessActionAction)
				return DataLogging.ProcessTaskEvent.ChangeActionAction;
			else if (action is ChangeMailTaskAction)
				return DataLogging.ProcessTaskEvent.ChangeMailTask;
			else if (action is ChangeAssignmentAction)
				return DataLogging.ProcessTaskEvent.ChangeAssignment;
			else if (action is RegisterExecutorAction)
				return DataLogging.ProcessTaskEvent.RegisterExecutor;
			else if (action is RegisterObjectsAction)
				return DataLogging.ProcessTaskEvent.RegisterObjects;
			else if (action is RegisterPredefinedExecutorAction)
				return DataLogging.ProcessTaskEvent.RegisterPredefinedExecutor;

			return DataLogging.ProcessTaskEvent.Unknown;
		}

		private static void SetMainProcess(DataLogging.ProcessLog log, ActiveActionReferenceObject parentActiveAction)
		{
			// If the parent action has no storage process, MainProcess keeps the value set from
			// the context data.
			var mainProcess = parentActiveAction?.StorageProcess;

			if (mainProcess is null)
			{
				return;
			}

			// Climbs one level per loop: for P3 started from an action in P2, and P2 from an
			// action in P1, the loop moves P3 to P2 to P1 and stops because P1 has no parent
			// action.
			while (mainProcess.StorageParentActiveAction?.StorageProcess is { } parentProcess)
			{
				mainProcess = parentProcess;
			}

			log.MainProcess = mainProcess.Guid;
		}


		private async void Run()
		{
			try
			{
				// _invokeTask is assigned before the await so that Dispose can wait for the real
				// work.
				await (_invokeTask = Invoke()).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{

			}
			catch (Exception exception)
			{
				// Only non-cancellation exceptions reach this log; cancellation is silently
				// dropped above.
				WorkflowDispatcherLog.Write(exception, nameof(ProcessWriteLogManager), true);
			}
			finally
			{
				// Once cleared, the next Start or End call launches a new Run.
				_runnedTask = null;
			}
		}

		private async Task Invoke()
		{
			await Task.Delay(_delay).ConfigureAwait(false);

			// Только начало задач
			Dictionary<Guid, DataLogging.ProcessLog> dictLogs;
			List<ProcessResultLog> resultLogs, notMatched;

			lock (_logsLock)
			{
				// Nothing arrived during the delay, so no tables are built and no server calls are
				// made.
				if (_logs.Count == 0 && _resultLogs.Count == 0)
				{
					return;
				}

				dictLogs = new Dictionary<Guid, DataLogging.ProcessLog>(_logs.Count);
				resultLogs = new List<ProcessResultLog>(_resultLogs);

				foreach (var log in _logs)
				{
					// Keyed by task Guid; if the same task was started twice in one snapshot, the
					// later start record replaces the earlier one.
					dictLogs[log.Task] = log;
				}

				// Clearing inside the same lock as the copy means each record goes into exactly
				// one snapshot.
				_logs.Clear();
				_resultLogs.Clear();
			}

			// Сопоставить только начало задач и их результаты
			notMatched = new List<ProcessResultLog>(resultLogs.Count);

			foreach (var resultLog in resultLogs)
			{
				// Example: starts for A and B and results for B and C give B its end date and
				// result, write A with a null EndDate, and put C in notMatched.
				if (dictLogs.TryGetValue(resultLog.Task, out var log))
				{
					log.EndDate = resultLog.EndDate;
					log.Result = resultLog.Result;
				}
				else
				{
					// A result whose start was sent in an earlier batch, or never recorded here,
					// cannot be merged and goes out separately.
					notMatched.Add(resultLog);
				}
			}

			// Each segment becomes its own table whose RowCount is the segment's count, and it is
			// sent with its own WriteLogs call.
			foreach (var logs in dictLogs.Values.SplitBySegments(_packetSize))
			{
				// Every column gets exactly one value per record in the loop below, so all columns
				// stay the same length as RowCount.
				var table = new DynamicDataTable("Logs")
				{
					RowCount = logs.Count
				};

				var taskColumn = table.AddGuidColumn(nameof(DataLogging.ProcessLog.Task));
				var startDateColumn = table.AddDateTimeColumn(nameof(DataLogging.ProcessLog.StartDate));
				var endDateColumn = table.AddNullableDateTimeColumn(nameof(DataLogging.ProcessLog.EndDate));

				var processColumn = table.AddGuidColumn(nameof(DataLogging.ProcessLog.Process));
				var mainProcessColumn = table.AddGuidColumn(nameof(DataLogging.ProcessLog.MainProcess));
				var activeActionColumn = table.AddGuidColumn(nameof(DataLogging.ProcessLog.ActiveAction));
				var parentActiveActionColumn = table.AddGuidColumn(nameof(DataLogging.ProcessLog.ParentActiveAction));

				var procedureColumn = table.AddGuidColumn(nameof(DataLogging.ProcessLog.Procedure));
				var stateColumn = table.AddGuidColumn(nameof(DataLogging.ProcessLog.State));
				var transitionColumn = table.AddGuidColumn(nameof(DataLogging.ProcessLog.Transition));

				var eventColumn = table.AddInt32Column(nameof(DataLogging.ProcessLog.Event));
				var threadIdColumn = table.AddInt32Column(nameof(DataLogging.ProcessLog.ThreadId));
				var threadCountColumn = table.AddInt32Column(nameof(DataLogging.ProcessLog.ThreadCount));
				var taskCountColumn = table.AddInt32Column(nameof(DataLogging.ProcessLog.TaskCount));
				var resultColumn = table.AddStringColumn(nameof(DataLogging.ProcessLog.Result));

				foreach (var log in logs)
				{
					taskColumn.RowValues.Add(log.Task);
					startDateColumn.RowValues.Add(log.StartDate);
					endDateColumn.RowValues.Add(log.EndDate);

					processColumn.RowValues.Add(log.Process);
					mainProcessColumn.RowValues.Add(log.MainProcess);
					activeActionColumn.RowValues.Add(log.ActiveAction);
					parentActiveActionColumn.RowValues.Add(log.ParentActiveAction);

					procedureColumn.RowValues.Add(log.Procedure);
					stateColumn.RowValues.Add(log.State);
					transitionColumn.RowValues.Add(log.Transition);

					// The enum is stored as its underlying Int32 value.
					eventColumn.RowValues.Add((Int32) log.Event);
					threadIdColumn.RowValues.Add(log.ThreadId);
					threadCountColumn.RowValues.Add(log.ThreadCount);
					taskCountColumn.RowValues.Add(log.TaskCount);
					resultColumn.RowValues.Add(log.Result);
				}

				table.Optimize();

				Connection.Server.WriteLogs(LogManagerType.Process, table);
			}


			// These tables carry only Task, EndDate and Result, matching them to rows by task
			// Guid.
			foreach (var logs in notMatched.SplitBySegments(_packetSize))
			{
				var table = new DynamicDataTable("UpdateLogs")
				{
					RowCount = logs.Count
				};

				var taskColumn = table.AddGuidColumn(nameof(ProcessResultLog.Task));

				var endDateColumn = table.AddNullableDateTimeColumn(nameof(ProcessResultLog.EndDate));
				var resultColumn = table.AddStringColumn(nameof(ProcessResultLog.Result));

				foreach (var log in logs)
				{
					taskColumn.RowValues.Add(log.Task);

					endDateColumn.RowValues.Add(log.EndDate);
					resultColumn.RowValues.Add(log.Result);
				}

				table.Optimize();

				Connection.Server.WriteLogs(LogManagerType.Process, table);
			}
		}


		public void Dispose()
		{
			// Waits for the StartNew task, which only covers Run up to its first await.
			_runnedTask?.Wait();
			// The empty continuation completes normally even if Invoke faulted or was cancelled,
			// so Dispose waits for Invoke without rethrowing its exception.
			_invokeTask?.ContinueWith(_ => { }).Wait();

			GC.SuppressFinalize(this);
		}
	}
}
