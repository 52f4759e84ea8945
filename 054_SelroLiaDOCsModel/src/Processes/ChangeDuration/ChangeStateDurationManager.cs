/*
 * Changes the duration of a process state whose duration exception has been raised. A manager
 * first matches pending exception server tasks against a process, state and active action, and
 * accepts only certain state kinds. It then deletes those tasks and registers the new duration
 * through a subclass hook. Next it exits every stored exception active action of the same type
 * with the subclass exit code, and finally calls the ChangeTask hook. The global variant works
 * with GlobalDurationException, and the plan variant works with DurationException and also moves
 * the task end date.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions;

namespace SelroLia.DOCs.Model.Processes.ChangeDuration
{
	#region Classes

	internal abstract class ChangeStateDurationManager : ChangeDurationManager
	{
		#region Constructors

		protected ChangeStateDurationManager(ActiveActionReferenceObject activeAction)
			: base(activeAction)
		{
		}

		protected ChangeStateDurationManager(ProcessReferenceObject process, ActiveActionReferenceObject activeAction) : base(process, activeAction)
		{
		}

		#endregion

		#region Methods

		#region protected

		protected abstract void UpdateDuration(DateTime? duration);

		protected abstract int GetExitCode();

		/// <summary>
		/// Returns true only for an exception task action whose process, exception type, state and
		/// active action all match the arguments. Any other kind of action, or any single mismatch,
		/// returns false.
		/// </summary>
		protected override bool FindAction(ProcessesTaskAction taskAction, Guid processGuid, Guid stateGuid, Guid activeActionGuid, Type dataType)
		{
			if ((taskAction is ExceptionTaskAction exceptionTaskAction) &&
				(exceptionTaskAction.Data.ProcessGuid == processGuid) &&
				(exceptionTaskAction.Data.Exception.ExceptionWrapper.GetExceptionType() == dataType) &&
				(exceptionTaskAction.Data.SubData is StateContextData stateContextData) &&
				(stateContextData.StateGuid == stateGuid) &&
				(stateContextData.ActiveActionGuid == activeActionGuid))
			{
				return true;
			}

			return false;
		}

		protected override bool Validate(ProcedureReferenceObject procedure, Guid stateGuid)
		{
			var state = procedure.FindState(stateGuid);

			return ValidateState(state);
		}

		protected override async ValueTask<bool> ValidateAsync(ProcedureReferenceObject procedure, Guid stateGuid, CancellationToken token)
		{
			var state = await procedure.FindStateAsync(stateGuid, token).ConfigureAwait(false);

			return ValidateState(state);
		}

		/// <summary>
		/// Only work, agreement, summator, wait-action and wait-notification states accept a
		/// duration change. Any other state kind returns false, and so does a null state, since it
		/// fails every type test.
		/// </summary>
		private static bool ValidateState(StateObject state)
		{
			return state is WorkObject ||
				state is AgreementObject ||
				state is SummatorObject ||
				state is WaitActionObject ||
				state is WaitNotificationObject;
		}

		/// <summary>
		/// The order of steps matters. Old server tasks are deleted first, and the matching
		/// exception actions are gathered before the new duration is registered. Each gathered
		/// action is then exited so the process can move on, and ChangeTask runs last. The
		/// processGuid parameter is not read here.
		/// </summary>
		protected override bool Update(ServerTask[] serverTasks, DateTime? duration, Type dataType, Guid processGuid, Guid activeActionGuid)
		{
			ServerTaskManager.DeleteTasks(serverTasks);

			// Keeps stored active actions whose data is exception data holding a
			// ProcessActionContextData for the same active action, with an exception of dataType.
			// The null-conditional drops actions that carry other data.
			var activeActions = Process.StorageActiveActions
				.Select(aa => new { aa, data = aa.GetData() as ActiveActionExceptionData })
				.Where(a => (a.data?.Data is ProcessActionContextData processActionData) &&
					(processActionData.ActiveActionGuid == activeActionGuid) &&
					(a.data.Exception.GetExceptionType() == dataType))
				.Select(a => a.aa)
				.ToArray();

			UpdateDuration(duration);

			var exitCode = GetExitCode();
			var user = Process.Reference.Connection.ClientView.GetUser();

			foreach (var activeAction in activeActions)
			{
				// Only actions that are currently in an exception state are exited, and all others
				// are skipped.
				if (activeAction.TryGetState() is ExceptionObject exception)
					exception.Exit(activeAction, exitCode, null, user, null, null, null);
			}

			ChangeTask(duration);

			return true;
		}

		protected override async Task<bool> UpdateAsync(ServerTask[] serverTasks, DateTime? duration, Type dataType, Guid processGuid, Guid activeActionGuid, CancellationToken token)
		{
			await ServerTaskManager.DeleteTasksAsync(serverTasks, token).ConfigureAwait(false);

			var activeActions = Process.StorageActiveActions
				.Select(aa => new { aa, data = aa.GetData() as ActiveActionExceptionData })
				.Where(a => (a.data?.Data is ProcessActionContextData processActionData) &&
					(processActionData.ActiveActionGuid == activeActionGuid) &&
					(a.data.Exception.GetExceptionType() == dataType))
				.Select(a => a.aa)
				.ToArray();

			// Cancellation is checked between steps, so an interrupted run returns false. Work
			// done before that point, such as deleted tasks, registered durations or exceptions
			// already exited, is not rolled back.
			if (token.IsCancellationRequested)
				return false;

			UpdateDuration(duration);

			var exitCode = GetExitCode();
			var user = Process.Reference.Connection.ClientView.GetUser();

			if (token.IsCancellationRequested)
				return false;

			foreach (var activeAction in activeActions)
			{
				if (token.IsCancellationRequested == false)
				{
					if (activeAction.TryGetState() is ExceptionObject exception)
					{
						exception.Exit(activeAction, exitCode, null, user, null, null, null);

						if (token.IsCancellationRequested)
							return false;
					}
				}
			}

			ChangeTask(duration);

			return true;
		}

		/// <summary>
		/// Hook that runs after all exits; it does nothing by default.
		/// </summary>
		protected virtual void ChangeTask(DateTime? duration)
		{
		}

		#endregion

		#endregion
	}

	internal class ChangeStateGlobalDurationManager : ChangeStateDurationManager
	{
		#region Constructors

		public ChangeStateGlobalDurationManager(ActiveActionReferenceObject activeAction)
			: base(activeAction)
		{
		}

		public ChangeStateGlobalDurationManager(ProcessReferenceObject process, ActiveActionReferenceObject activeAction) : base(process, activeAction)
		{
		}

		#endregion

		#region Properties

		public override string Description => Resources.Strings.Texts.ChangeDurationInProcessText;

		#endregion

		#region Methods

		#region protected

		protected override Type GetDataType()
		{
			return typeof(GlobalDurationException);
		}

		/// <summary>
		/// Builds a context from the active action's current state and registers the new global
		/// duration with it. The using block disposes the context once registration returns.
		/// </summary>
		protected override void UpdateDuration(DateTime? duration)
		{
			using (var data = new StateContextData(ActiveAction.TryGetState(), ActiveAction))
			{
				EventsManager.Duration.RegisterGlobal(data, duration);
			}
		}

		/// <summary>
		/// Passed to every exit call for the matched exception states; the plan variant returns the
		/// same value.
		/// </summary>
		protected override int GetExitCode() => 2;

		#endregion

		#endregion
	}

	internal class ChangeStatePlanDurationManager : ChangeStateDurationManager
	{
		#region Constructors

		public ChangeStatePlanDurationManager(ActiveActionReferenceObject activeAction)
			: base(activeAction)
		{
		}

		public ChangeStatePlanDurationManager(ProcessReferenceObject process, ActiveActionReferenceObject activeAction) : base(process, activeAction)
		{
		}

		#endregion

		#region Properties

		public override string Description => Resources.Strings.Texts.ChangePlanDurationText;

		#endregion

		#region Methods

		#region protected

		protected override Type GetDataType()
		{
			return typeof(DurationException);
		}

		/// <summary>
		/// Same flow as the global variant, but it registers an ordinary plan duration instead.
		/// </summary>
		protected override void UpdateDuration(DateTime? duration)
		{
			using (var data = new StateContextData(ActiveAction.TryGetState(), ActiveAction))
			{
				EventsManager.Duration.Register(data, duration);
			}
		}

		protected override int GetExitCode() => 2;

		/// <summary>
		/// Moves the end date of the task tied to this active action to the new duration, passing
		/// null through unchanged.
		/// </summary>
		protected override void ChangeTask(DateTime? duration)
		{
			TaskManager.ChangeTaskEndDate(ActiveAction, duration);
		}

		#endregion

		#endregion
	}

	#endregion
}
