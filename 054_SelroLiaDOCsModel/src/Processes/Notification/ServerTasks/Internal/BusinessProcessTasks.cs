/*
 * Runs server tasks that drive a business process through its lifecycle. The abstract base sends
 * each run through the workflow dispatcher. It reloads the process if needed, reads the process
 * status under a per-process lock and picks a handler for that status. The concrete actions
 * complete, pause or resume the process, and share the serialized EventContextData. Completion
 * removes the finishing active action and marks the process completed only when no non-exception
 * actions remain. For a nested process, it then returns control to the parent state. Pause and
 * resume switch the process's other server tasks off or on, update the status and raise the
 * matching procedure event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Tasks;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References.Procedures.States.Simples;
using SelroLia.DOCs.Model.References.Processes;
using CommonTexts = SelroLia.DOCs.Resources.Strings.Texts;
namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
	/// <summary>Действие серверной задачи выполнения автоматической задачи бизнес-процесса.</summary>
	public abstract class ProcessesTaskAction : TaskAction
	{
		#region Поля и свойства.

		/// <summary>
		/// The work a subclass does while the process is Running, Run or Errored. Its tuple becomes
		/// the TaskActionResult that Execute returns.
		/// </summary>
		protected abstract (bool success, string errorText) Executing();

		/// <summary>Возвращает признак системной задачи.</summary>
		internal virtual bool IsSystem => false;

		/// <summary>
		/// The base returns false. All three concrete actions in this file override it with true.
		/// </summary>
		internal virtual bool IsNeedBlock => false;

		/// <summary>Ссылка на объект, содержащий данные для исполнения серверной задачи.</summary>
		[XmlIgnore]
		public EventContextData Data => SerializableData;

		/// <summary>Ссылка на объект, содержащий данные для исполнения серверной задачи.</summary>
		public EventContextData SerializableData { get; set; }

		/// <summary>Возвращает признак начала выполнения действия.</summary>
		[DefaultValue(true)]
		public bool IsCompetitive { get; set; }

		/// <summary>
		/// Reads NotificationsManager.CurrentTask on every access, so it is the task the manager
		/// holds as current at that moment, not a value stored with the action.
		/// </summary>
		[XmlIgnore]
		protected ServerTask Task => NotificationsManager.CurrentTask;

		#endregion

		#region Конструктор.
		
		public ProcessesTaskAction()
		{
			// XmlSerializer skips writing a value equal to its DefaultValue, so a missing element
			// must still come out true after deserialization; setting it here keeps the two in
			// step.
			IsCompetitive = true;
		}

		public ProcessesTaskAction(EventContextData data)
			: this()
		{
			// Chains to this() so IsCompetitive is already true when the data is assigned.
			SerializableData = data;
		}

		#endregion

		internal void Initialize()
		{
			// Registers OnLoadProcess as the hook that shapes process loading, where subclasses
			// add the fields and relations they read. Nothing happens when Data is null.
			Data?.SetProcessLoadSettings(OnLoadProcess);
		}

		protected override void OnDeserialized(ServerConnection connection)
		{
			Data?.OnDeserialized(connection);
		}

		internal void ClearDataCache(bool unregisterData = true)
		{
			Data?.ClearDataCache(unregisterData);
			GarbageCollectorRunner.Collect();
		}

		#region Методы.
		
		public sealed override TaskActionResult Execute(MacroContext context)
		{
			// All runs go through WorkflowDispatcher, and the sealed override keeps subclasses
			// from skipping it. The cast throws if the context is not a TaskActionContext.
			var (success, errorText) = WorkflowDispatcher.Dispatch((TaskActionContext)context);
			return new TaskActionResult(errorText, success);
		}

		internal (bool success, string errorText) ExecuteImplement()
		{
			// When the process is not loaded yet, it is reloaded with the same OnLoadProcess
			// settings that Initialize registered.
			if (!Data.CheckIsProcessLoadedAndTrySet())
			{
				Data.ReloadProcess(OnLoadProcess);
			}

			var process = Data.Process;

			// A missing process is reported as success with an explanatory message, and its
			// dispatcher cache entry is dropped.
			if (process is null)
			{
				WorkflowDispatcher.DeleteProcessCache(Data.ProcessGuid);
				return (true, string.Format(Texts.ProcessNotFoundFormat, Data.ProcessGuid));
			}

			ProcessReferenceObject.StatusTypes status;

			// Only the status read is guarded. The lock is released before the handler runs, and
			// handlers take their own locks where they change state.
			lock (ProcessStateLocker.GetLockObject(process))
			{
				status = process.StatusType;
			}

			return ExecuteImplement(status);
		}

		private (bool success, string errorText) ExecuteImplement(ProcessReferenceObject.StatusTypes status)
		{
			// Maps status to handler: Paused goes to the paused handler, Terminated and
			// Terminating to the terminated handler, and Completed to the completed handler.
			// Running, Run and Errored all go to Executing, so an errored process still runs its
			// work. Any other value throws.
			switch (status)
			{
				case ProcessReferenceObject.StatusTypes.Paused:
					return OnProcessPausedExecuting();
				case ProcessReferenceObject.StatusTypes.Terminated:
				case ProcessReferenceObject.StatusTypes.Terminating:
					return OnProcessTerminatedExecuting();
				case ProcessReferenceObject.StatusTypes.Completed:
					return OnProcessCompletedExecuting();
				case ProcessReferenceObject.StatusTypes.Running:
				case ProcessReferenceObject.StatusTypes.Run:
				case ProcessReferenceObject.StatusTypes.Errored:
					return Executing();
				default:
					throw new InvalidOperationException(Texts.UnknownStatusProcessText);
			}
		}

		protected virtual void OnLoadProcess(LoadSettings loadSettings)
		{
			// пустая реализация
		}

		private void TryDeleteActiveAction()
		{
			// Only ProcessActionContextData carries an active action. For other data kinds, and
			// when the active action is null, nothing is deleted.
			if (Data is ProcessActionContextData processActionData)
			{
				var activeAction = processActionData.ActiveAction;

				if (activeAction is null)
				{
					return;
				}

				ActiveActionManager.TryDelete(activeAction, Data.ProcessGuid);
			}
		}

		protected virtual (bool success, string errorText) OnProcessTerminatedExecuting()
		{
			// A finished or terminated process needs no further work, so the active action is
			// removed and success is reported.
			TryDeleteActiveAction();

			return (true, null);
		}

		protected virtual (bool success, string errorText) OnProcessCompletedExecuting()
		{
			TryDeleteActiveAction();
			return (true, null);
		}

		protected virtual (bool success, string errorText) OnProcessPausedExecuting()
		{
			// On a paused process, the task disables itself and reports failure with a "disabled"
			// message. ProcessResumeAction overrides this so it can run while paused.
			Task.Enabled = false;

			try
			{
				Task.Save();
			}
			finally
			{
				// The data cache is cleared even when Save throws.
				ClearDataCache();
			}

			return (false, string.Format(CommonTexts.ServerTaskIsDisabledFormat, Task));
		}

		#endregion
	}

	/// <summary>Действие серверной задачи завершения бизнес-процесса.</summary>
	public class ProcessCompleteAction : ProcessesTaskAction
	{
		#region Свойства.
		
		public override string Name => Texts.CompletionOfBusinessProcessText;       

		/// <summary>Возвращает данные действия серверной задачи.</summary>
		public new ProcessCompleteActionData Data => (ProcessCompleteActionData)base.Data;

		internal sealed override bool IsNeedBlock => true;

		#endregion

		#region Конструкторы.
		
		public ProcessCompleteAction()
		{
		}

		public ProcessCompleteAction(EventContextData data) 
			: base(data)
		{
		}

		#endregion

		#region Методы.
		
		protected override (bool, string) Executing()
		{
			// SubData is required. Without it the action throws ArgumentNullException instead of
			// completing.
			var data = Data.SubData ?? throw new ArgumentNullException(nameof(Data.SubData));

			var changedExecuting = Execute(data);

			// EndChangeVariables runs whether or not the process was finished, but not if Execute
			// throws.
			data.EndChangeVariables();

			// The dispatcher cache entry is dropped only when this run actually switched the
			// process to Completed.
			if (changedExecuting)
			{
				WorkflowDispatcher.DeleteProcessCache(Data.ProcessGuid);
			}

			return (true, null);
		}

		protected override void OnLoadProcess(LoadSettings loadSettings)
		{
			// Loads what Execute and Finish read: the finish date to write, the parent active
			// action, and the procedure's variable data.
			loadSettings.AddParameters(ProcessReferenceObject.Fields.FinishDateTime);

			loadSettings.AddRelation(ProcessReferenceObject.Relations.ParentActiveAction);
			
			loadSettings
				.AddRelation(ProcessReferenceObject.Relations.Procedure)
					.AddParameters(ProcedureReferenceObject.FieldKeys.VariablesData);
		}

		/// <summary>
		/// Returns true only when Finish switched the process to Completed during this call.
		/// </summary>
		private bool Execute(StateContextData data)
		{
			var wasFinished = false;

			var process = Data.Process;
			var activeAction = data.ActiveAction;

			if (process is null || activeAction is null)
			{
				return false;
			}

			var activeActionData = activeAction.GetData();

			// The other active actions are captured before the current one is deleted and the
			// process's active-action link is cleared.
			var actions = 
				process.StorageActiveActions
					.Except(new[] { activeAction })
					.ToArray();

			ActiveActionManager.TryDelete(activeAction, Data.ProcessGuid);

			process.ActiveActionsLink.Clear();

			var exceptionActiveActions = new List<ActiveActionReferenceObject>();
			var otherActiveActions = new List<ActiveActionReferenceObject>();

			// Actions whose state class is an exception state do not keep the process alive;
			// Finish exits them. An action whose state cannot be resolved counts as "other".
			foreach (var action in actions)
			{
				var state = action.TryGetState();
				if (state != null && state.Class.IsException)
				{
					exceptionActiveActions.Add(action);
				}
				else
				{
					otherActiveActions.Add(action);
				}
			}

			var existOtherActiveActions = otherActiveActions.Count > 0;

			// Если не нашли состояние родительского процесса,
			// то считаем что завершающий процесс был вызван из события.
			var parentActiveAction = process.StorageParentActiveAction;
			var mainProcess = parentActiveAction is null;
			var parentState = !mainProcess 
				? parentActiveAction.TryGetState() as ProcessInitiationObject 
				: null;

			// A parent whose state is not a ProcessInitiationObject is handled like a top-level
			// process.
			if (!mainProcess && parentState is null)
			{
				mainProcess = true;
			}

			// This branch runs for a top-level process, or when the parent's initiation state maps
			// a transition to the End state type. Otherwise the else branch merges data into the
			// parent.
			if (mainProcess || parentState.ExistTransitionStateMapObject(StateTypes.Keys.End))
			{
				// The process is finished only when no non-exception actions remain. With other
				// actions still active, it stays open.
				if (!existOtherActiveActions)
				{
					wasFinished = Finish(exceptionActiveActions);

					ProcessActionsReference.FinishRunAction(process);

					if (wasFinished)
					{
						RaiseEvent();
					}
				}

				// A top-level process has no parent to return to, so the result ends here.
				if (mainProcess)
				{
					return wasFinished;
				}

				// Выход из текущего вложенного процесса
				var transitionsGuids = GetTransitionGuids(data, parentState);

				// With other actions still active, the exit targets the last element of Branch(2)
				// rather than the parent itself. The equality test passed to Exit tells the two
				// cases apart.
				var parentActiveActionObj =  existOtherActiveActions
					? parentActiveAction.Branch(2).Last()
					: parentActiveAction;

				var parentActiveActionObjData = parentActiveActionObj.GetData();

				SetActiveActionData(parentActiveActionObj, parentActiveActionObjData, activeActionData);

				parentState.Exit(parentActiveActionObj, transitionsGuids, parentActiveActionObj == parentActiveAction, data.Variables, activeActionData.Variables);
			}
			else
			{
				var parentActiveActionData = parentActiveAction.GetData();

				var comments = parentActiveActionData.Comments.ToList();
				var objects = parentActiveActionData.ObjectsList.ToList();

				// Merges the child's objects and comments into the parent's, de-duplicated by
				// guid, with the parent's entries first. Example: parent objects A, B and child
				// objects B, C give A, B, C.
				foreach (var objectInfo in activeActionData.ObjectsList)
				{
					if (!objects.Any(oi => oi.ObjectGuid == objectInfo.ObjectGuid))
					{
						objects.Add(objectInfo);
					}
				}

				foreach (var comment in activeActionData.Comments)
				{
					if (!comments.Any(c => c.Guid == comment.Guid))
					{
						comments.Add(comment);
					}
				}

				SetActiveActionData(parentActiveAction, parentActiveActionData, objects.ToList(), comments.ToArray(), activeActionData);

				// Only the last non-exception action finishes the process. It then disposes the
				// process's lock objects and exits the parent state with no transition guids.
				if (!existOtherActiveActions)
				{
					wasFinished = Finish(exceptionActiveActions);

					ProcessActionsReference.FinishRunAction(process);

					if (wasFinished)
					{
						RaiseEvent();
					}

					ProcessStateLocker.DisposeLockObjects(data.ProcessGuid);

					parentState.Exit(parentActiveAction, null, true, data.Variables, activeActionData.Variables);
				}
			}

			return wasFinished;
		}

		private static void SetActiveActionData(
			ActiveActionReferenceObject parentActiveAction, 
			ActiveActionData parentActiveActionData, 
			ActiveActionData activeActionData)
		{
			SetActiveActionData(
				parentActiveAction,
				parentActiveActionData,
				activeActionData.ObjectsList,
				activeActionData.Comments,
				activeActionData);
		}

		private static void SetActiveActionData(
			ActiveActionReferenceObject parentActiveAction,
			ActiveActionData parentActiveActionData,
			List<ObjectInfo> objects,
			TaskComment[] comments,
			ActiveActionData activeActionData)
		{
			// The parent's lists are overwritten, then runtime data is copied from the child. The
			// save runs under the lock for the parent's process and active action, and it may
			// replace the reference passed by ref.
			parentActiveActionData.ObjectsList = objects;
			parentActiveActionData.Comments = comments;

			ActiveActionManager.CopyRuntimeData(parentActiveActionData, activeActionData);

			lock(ProcessStateLocker.GetLockObject(parentActiveAction.StorageProcess, parentActiveAction))
				ActiveActionManager.SaveData(ref parentActiveAction, parentActiveActionData);
		}

		private static Guid[] GetTransitionGuids(StateContextData data, ProcessInitiationObject parentState)
		{
			// Returns a one-element array with the mapped transition for the finishing state. It
			// returns null when there is no mapping or the transition guid is empty.
			var index = parentState.GetTransitionStateMapObjectByState(data.StateGuid);
			return 
				index != null && 
				index.Transition.Value != Guid.Empty
					? new[] { index.Transition.Value }
					: null;
		}

		private bool Finish(List<ActiveActionReferenceObject> exceptionActiveActions)
		{
			var process = Data.Process;

			if (process is null)
			{
				return false;
			}

			// The status is checked again under the process lock. If another run already completed
			// or terminated the process, this returns false and no finish event is raised.
			lock (ProcessStateLocker.GetLockObject(Data.ProcessGuid))
			{
				var statusType = process.StatusType;

				if (statusType == ProcessReferenceObject.StatusTypes.Completed ||
					statusType == ProcessReferenceObject.StatusTypes.Terminated)
				{
					return false;
				}

				// Exception-state actions are exited first, then the process's tasks are
				// cancelled, and finally the status and finish time are stored.
				foreach (var activeAction in exceptionActiveActions)
				{
					activeAction.TryGetState().Exit(activeAction);
				}

				TaskManager.CancelProcessTasks(Data.Connection, process, Data.ProcessGuid);

				ReferenceObjectExtensions.ModifyActual(ref process, p =>
				{
					process.StatusType = ProcessReferenceObject.StatusTypes.Completed;
					// DateTime.Now stores the server's local time.
					process.FinishDateTime.Value = DateTime.Now;
				}, true);
			}

			return true;
		}

		private void RaiseEvent()
		{
			ProcessEventContext
				.RaiseProcedureEvent(ProcessEventsProvider.FinishProcessEvent, Data);
		}

		#endregion
	}

	/// <summary>Действие серверной задачи приостановки бизнес-процесса.</summary>
	public class ProcessPauseAction : ProcessesTaskAction
	{
		#region Свойства.
		
		public override string Name => Texts.SuspensionOfBusinessProcessText;

		/// <summary>Возвращает данные действия серверной задачи.</summary>
		[XmlIgnore]
		public new BusinessProcessContextData Data => (BusinessProcessContextData)base.Data;

		/// <summary>
		/// When true, the process is set to Errored instead of Paused, and the other tasks are left
		/// enabled.
		/// </summary>
		public bool IsErrored { get; set; }

		internal sealed override bool IsNeedBlock => true;

		#endregion

		#region Конструкторы.
		
		public ProcessPauseAction()
		{
		}

		public ProcessPauseAction(ProcessReferenceObject process)
			: base(new BusinessProcessContextData(process))
		{

		}
		#endregion

		#region Методы.
		
		protected override (bool, string) Executing()
		{
			if (!IsErrored)
			{
				var tasksManager = new ProcessServerTaskManager(Data.Connection);

				var processTasks = tasksManager.GetTasks(Data.ProcessGuid);

				foreach (var serverTask in processTasks)
				{
					// Disables every other enabled process task of this process. It stops at the
					// first failed save, and tasks disabled before that stay disabled.
					if (serverTask.Guid != Task.Guid && serverTask.Action is ProcessesTaskAction && serverTask.Enabled)
					{
						serverTask.Enabled = false;

						try
						{
							if (!serverTask.Save())
							{
								return (false, string.Format(CommonTexts.ServerTaskIsNotSavedFormat, Task));
							}
						}
						finally
						{
							// The cache is cleared after each disabled task, including when Save
							// fails or throws.
							ClearDataCache();
						}
					}
				}
			}

			var process = Data.Process;

			ProcessReferenceObject.StatusTypes status;

			lock (ProcessStateLocker.GetLockObject(Data.ProcessGuid))
			{
				status = IsErrored
					? ProcessReferenceObject.StatusTypes.Errored
					: ProcessReferenceObject.StatusTypes.Paused;

				// The status is written only when it differs, so repeating a pause does not modify
				// the object again.
				if (process.StatusType != status)
				{
					ReferenceObjectExtensions.ModifyActual(ref process, p =>
					{
						process.StatusType = status;
					}, true);
				}
			}

			// The pause event's result becomes the task result.
			var result = ProcessEventContext
				.RaiseProcedureEvent(ProcessEventsProvider.PauseProcessEvent, Data);

			return result;
		}

		#endregion
	}

	/// <summary>Действие серверной задачи возобновление выполнения бизнес-процесса.</summary>
	[Serializable]
	public class ProcessResumeAction : ProcessesTaskAction
	{
		#region Свойства.
		
		public override string Name => Texts.ResumptionOfBusinessProcessText;

		/// <summary>Возвращает данные действия серверной задачи.</summary>
		[XmlIgnore]
		public new BusinessProcessContextData Data => (BusinessProcessContextData)base.Data;

		internal sealed override bool IsNeedBlock => true;

		#endregion

		#region Конструкторы.
		
		public ProcessResumeAction()
		{
		}

		public ProcessResumeAction(ProcessReferenceObject process)
			: base(new BusinessProcessContextData(process))
		{

		}

		#endregion

		#region Методы.
		
		protected override (bool, string) OnProcessPausedExecuting()
		{
			// A paused process is exactly the case resume must handle, so it runs the resume work
			// instead of the base behaviour of disabling itself.
			return Executing();
		}

		protected override (bool, string) Executing()
		{
			var processManager = new ProcessServerTaskManager(Data.Connection);

			var processTasks = processManager.GetTasks(Data.ProcessGuid);

			foreach (var serverTask in processTasks)
			{
				// Re-enables the process's other disabled tasks and stops at the first failed
				// save, leaving earlier ones enabled.
				if (serverTask.Guid != Task.Guid && serverTask.Action is ProcessesTaskAction && !serverTask.Enabled)
				{
					serverTask.Enabled = true;

					if (!serverTask.Save())
					{
						return (false, string.Format(CommonTexts.ServerTaskIsNotSavedFormat, Task));
					}
				}
			}

			var process = Data.Process;

			// The status is recalculated from the process's active exceptions rather than assigned
			// a fixed value here.
			process.UpdateStatusForActiveExceptions();

			var result = ProcessEventContext.RaiseProcedureEvent(ProcessEventsProvider.ResumeProcessEvent, Data);

			return result;
		}


		#endregion
	}
}
