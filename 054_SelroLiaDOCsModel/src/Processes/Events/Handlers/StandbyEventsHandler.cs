// Файл: StandbyEventsHandler.cs
// Описание: Handler of events for the type of the state "Standby".

using System;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	/// <summary>
	/// Handles a standby state that waits until a deadline on the global work calendar. Enter
	/// raises the enter-state event, computes the deadline from the MaxStandbyTime offset, saves
	/// standby data for the active action under a lock keyed by process and active action, and
	/// passes the deadline to state.Exit. If that succeeds, a macro is started on the default
	/// scheduler. RunMacro then re-checks the active action under the same lock, begins the exit
	/// and deletes pending raise-event tasks. Exit deletes the action's raise-event tasks, replaces
	/// its standby data with a base copy, raises the exit event and follows transitions.
	/// </summary>
	internal sealed class StandbyEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		private const string _enterEventHandlerName = @"""Standby"" state ""Enter"" event handler";
		private const string _exitEventHandlerName = @"""Standby"" state ""Exit"" event handler";

		#region Overrides of ProcessEventHandlerProviderItem

		protected override void RegisterDelegates()
		{
			Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.Standby);
			Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.Standby);
		}

		#endregion

		public void Enter(EventContext context, StateContextData data)
		{
			Register();

			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context))
				return;

			var state = (StandbyObject) data.State;

			// With no configured value, a default DateTimeParameterOffset is used.
			var standby = context.GetValue(state, StandbyObject.Fields.MaxStandbyTime, new DateTimeParameterOffset());
			var now = DateTime.Now;
			// Years, months and days are first turned into whole calendar days: the date-only
			// offset applied to now, minus now, floored, so any fraction of a day is dropped
			// before the calendar advances by that many days.
			var offset = new DateTimeParameterOffset(standby.Years, standby.Months, standby.Days, 0, 0, 0);

			var span = offset.NowWithOffset - now;
			int days = (int) Math.Floor(span.TotalDays);
			var calendar = context.Connection.References.GlobalParameters.GlobalCalendar;
			var time = calendar.WorkTimeManager.CalcTaskEndTime(now, days);

			// Hours, minutes and seconds are then added as a TimeSpan through the same work-time
			// manager.
			var otherTime = new TimeSpan(0, standby.Hours, standby.Minutes, standby.Seconds);
			time = calendar.WorkTimeManager.CalcTaskEndTime(time, otherTime);

			var macros = context.GetToOneValue<Macro>(state, StandbyObject.Relations.Macro);
			var method = context.GetValue<string>(state, MacrosObject.Fields.Method);

			var activeActionData = ActiveActionStandbyData.CreateFrom(data.ActiveAction.GetData());

			// The same per-process, per-action lock is used by RunMacro and Exit.
			lock(ProcessStateLocker.GetLockObject(data.ProcessGuid, data.ActiveActionGuid))
			{
				ActiveActionManager.TrySaveData(data.ActiveAction, activeActionData);
			}

			// NeedSequence is false only during state.Exit and is restored in finally even if Exit
			// throws.
			var needSequence = context.NeedSequence;
			try
			{
				context.NeedSequence = false;
				// If state.Exit returns false, the macro is never started.
				if (!state.Exit(data.ActiveAction, time))
					return;
			}
			finally
			{
				context.NeedSequence = needSequence;
			}

			// The macro runs on the scheduler, so Enter returns before it finishes.
			Action run = () => RunMacro(macros, context, method, data);
			run.StartOnDefaultScheduler();
		}

		/// <summary>
		/// Runs off the caller's thread, so any exception is registered with ExceptionManager
		/// instead of being rethrown.
		/// </summary>
		private static void RunMacro(Macro macro, EventContext context, string method, StateContextData data)
		{
			try
			{
				context.ProvideMacroExit(() =>
				{
					macro?.Run(context, method);
				});

				// A check without reload comes first; under the lock the action is reloaded and
				// checked again, since it may have been changed or exited meanwhile.
				if (GetActiveAction(data, true, false) == null) return;

				lock(ProcessStateLocker.GetLockObject(data.ProcessGuid, data.ActiveActionGuid))
				{
					var activeAction = GetActiveAction(data, true, true);
					if (activeAction == null) return;

					var now = DateTime.Now;

					// Only tasks for this action that have not run yet and are scheduled after now
					// are collected before ExitBegin and deleted after it.
					var repeatTasks = new ProcessServerTaskManager(context.Connection)
						.GetTasks(data.ProcessGuid, typeof(RaiseEventTaskAction))
						.Where(t =>
						{
							var raiseEventTaskAction = t.Action as RaiseEventTaskAction;

							return raiseEventTaskAction != null
								&& raiseEventTaskAction.Data.ActiveActionGuid == data.ActiveActionGuid
								&& t.ExecuteCount == 0 && t.NextExecuteTime > now;
						})
						.ToArray();

					context.ExitBegin(data, activeAction);

					WorkflowDispatcher.DeleteSequenceTasks(repeatTasks);
				}
			}
			catch(Exception exception)
			{
				ExceptionManager.RegisterException(exception);
			}
		}

		private static ActiveActionReferenceObject GetActiveAction(StateContextData data, bool checkState = false, bool reload = true)
		{
			ActiveActionStandbyData activeActionData;
			return GetActiveAction(data, out activeActionData, checkState, reload);
		}

		/// <summary>
		/// Returns null when the action is missing, deleted, locked by another user, on a different
		/// step while checkState is set, or holds data that is not ActiveActionStandbyData. A
		/// reload happens only when requested and the action is already loaded.
		/// </summary>
		private static ActiveActionReferenceObject GetActiveAction(StateContextData data, out ActiveActionStandbyData activeActionData,
			bool checkState = false, bool reload = true)
		{
			activeActionData = null;

			ActiveActionReferenceObject activeAction;
			if (reload && data.IsActiveActionLoaded())
			{
				activeAction = data.ActiveAction;
				if (activeAction == null)
					return null;
				activeAction.TryReload();
			}
			else
				activeAction = data.ActiveAction;

			if (activeAction == null ||
				activeAction.IsDeleted ||
				activeAction.LockState == ReferenceObjectLockState.LockedByOtherUser)
				return null;

			if (checkState && activeAction.StepGuid.Value != data.StateGuid)
				return null;

			activeActionData = activeAction.GetData() as ActiveActionStandbyData;
			if (activeActionData == null)
				return null;

			return activeAction;
		}

		public void Exit(EventContext context, ExitStateContextData data)
		{
			// Unlike RunMacro, every raise-event task for this action is deleted, whatever its
			// execution count or time.
			var repeatTasks = new ProcessServerTaskManager(context.Connection)
				.GetTasks(data.ProcessGuid, typeof(RaiseEventTaskAction))
				.Where(t =>
				{
					var raiseEventTaskAction = t.Action as RaiseEventTaskAction;

					return raiseEventTaskAction != null && raiseEventTaskAction.Data.ActiveActionGuid == data.ActiveActionGuid;
				})
				.ToArray();

			WorkflowDispatcher.DeleteSequenceTasks(repeatTasks);

			if (GetActiveAction(data, reload: false) == null)
				return;

			ActiveActionReferenceObject activeAction;
			lock(ProcessStateLocker.GetLockObject(data.ProcessGuid, data.ActiveActionGuid))
			{
				ActiveActionStandbyData activeActionData;
				activeAction = GetActiveAction(data, out activeActionData, reload: true);
				if (activeAction == null)
					return;

				// The standby-specific data is replaced by its base copy.
				var baseData = activeActionData.CopyBase();

				ActiveActionManager.SaveData(ref activeAction, baseData);

				UpdateLocalVariables(false);
				UpdateComments(false);
				Unregister(false);
			}

			// The exit event is raised outside the lock; if it returns false, no changes are
			// applied and no transitions are followed.
			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context))
				return;

			ApplyChanges(data);
			// Transitions run on the action reloaded under the lock.
			activeAction.GoTransitions(data);
		}
	}
}
