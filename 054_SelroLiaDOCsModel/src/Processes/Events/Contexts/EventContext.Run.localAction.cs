/*
 * Lets a macro queue state exits and then carries them out when the state it runs in is left.
 * While ProvideMacroExit runs a delegate, CanMacroExit reads true. AddMacroExit appends each
 * requested exit to _exitData, a list shared with the ExitBegin and TryExceptionExitBegin
 * overloads. When that list is non-empty, MacroExitBegin splits the current active action into one
 * branch per queued exit. Each branch is then sent to the workflow dispatcher or moved straight
 * into a target state. The list is cleared after every exit attempt, even when the attempt fails.
 */
namespace SelroLia.DOCs.Model.Processes.Events.Contexts
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.Processes.Dispatching;
	using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
	using SelroLia.DOCs.Model.Processes.Notification.ServerTasks;
	using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
	using SelroLia.DOCs.Model.Processes.Objects;
	using SelroLia.DOCs.Model.Processes.Variables;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.ActiveAction;
	using SelroLia.DOCs.Model.References.ActiveActions;
	using SelroLia.DOCs.Model.References.Procedures;
	using SelroLia.DOCs.Model.References.Processes;

	partial class EventContext
	{
		/// <summary>
		/// Holds one queued exit: the raised action and the start time that is passed on to
		/// WorkflowDispatcher.RegisterSequence.
		/// </summary>
		private sealed class MacroExitData
		{
			public readonly RaiseEventTaskAction Action;
			public readonly DateTime StartTime;

			public MacroExitData(RaiseEventTaskAction action, DateTime startTime)
			{
				Action = action;
				StartTime = startTime;
			}
		}

		/// <summary>
		/// Queued exits in the order they were added, with null meaning none. Entry i is paired
		/// with branch i of the active action.
		/// </summary>
		private List<MacroExitData> _exitData;

		/// <summary>
		/// All queued actions must point at the current active action, or nothing is branched.
		/// Branch(n) then yields the exit branches, and _exitData[i] is bound to
		/// exitActiveActions[i].
		/// </summary>
		private void MacroExitBegin(StateContextData data)
		{
			try
			{
				ActiveActionReferenceObject currentActiveAction =
					data.ActiveAction ?? throw new ArgumentNullException("ActiveAction");

				foreach (RaiseEventTaskAction action in _exitData.Select(ed => ed.Action))
				{
					if (action.Data?.ActiveAction != currentActiveAction)
						throw new InvalidOperationException("RaiseEventTaskAction");
				}

				ActiveActionReferenceObject[] exitActiveActions = currentActiveAction.Branch(_exitData.Count).ToArray();
				for (int i = 0; i < _exitData.Count; i++)
				{
					ExitStateCore(_exitData[i], exitActiveActions[i]);
				}
			}
			finally
			{
				// Clearing here, even on an exception, makes the next ExitBegin see an empty list
				// and take the plain state exit.
				_exitData = null;
			}
		}

        private String GetMacroExitComment()
        {
			// Only comments from ExitStateContextData exits are used, and blank texts are dropped.
			// For example, the texts "A", " " and "B" give "A\r\n\r\nB"; if nothing is left, the
			// result is null.
			string commentText = String.Join("\r\n\r\n", _exitData.Select(e => e.Action.Data).OfType<ExitStateContextData>().SelectMany(d => d.Comments).Select(c => c.Text).Where(t => !String.IsNullOrWhiteSpace(t)));
			return (commentText.Length > 0 ? commentText : null);
		}

		/// <summary>
		/// With exactly one transition, the target is that state from the procedure. Otherwise it
		/// is the given state, and a null target returns without any change. The active action's
		/// objects, variables and step type are updated under the per-process lock before the state
		/// is entered.
		/// </summary>
		private void ExitStateCore(MacroExitData exitData, ActiveActionReferenceObject exitActiveAction, ProcessReferenceObject process, ExitStateContextData exitStateData, StateObject state)
		{
			EventsManager.Comments.Register(exitStateData, true);

			StateObject targetState = exitStateData.TransitionGuids.Count == 1
									   ? Data.Procedure.ProcedureStatesReference.Find(exitStateData.TransitionGuids[0])
									   : state;

			if (targetState == null)
				return;

			lock (ProcessStateLocker.GetLockObject(process, exitActiveAction))
			{
				SelroLia.DOCs.Model.References.ReferenceObjectExtensions.TryEndChanges(exitActiveAction, aa =>
				{
					ActiveActionData actionData = aa.GetData();
					if (!exitStateData.NextObjects.IsNullOrEmpty())
						actionData.AddObjects(exitStateData.NextObjects);
					if (exitStateData.LocalVariableChanges != null)
						VariableHelper.MergeChangeable(actionData.Variables, exitStateData.LocalVariableChanges);
					aa.SaveData(actionData);

					aa.ChangeStepTypeToState(targetState.Guid);
				});
			}

			targetState.Enter(exitActiveAction);
		}

		/// <summary>
		/// Rebinds the queued action to its own branch before registering it, so each sequence runs
		/// on a separate active action.
		/// </summary>
		private void ExitStateCore(MacroExitData exitData, ActiveActionReferenceObject exitActiveAction)
		{
			exitData.Action.Data.ActiveAction = exitActiveAction;

			if (!WorkflowDispatcher.RegisterSequence(Connection, exitData.Action, exitData.StartTime))
				// даже не просмотренные в этой цепочке действия один актион перевели в StateIs или в Join
				// все должно было быть разобрано при поиске "активных актионов по ветвям" в WorkflowDispatcher.RegisterSequence(...)
				throw new InvalidOperationException("Not all actions is done");
		}

		/// <summary>
		/// The flag is reset in finally, so CanMacroExit is true only while the delegate runs, even
		/// if the delegate throws.
		/// </summary>
		internal void ProvideMacroExit(Action action)
		{
			_canMacroExit = true;
			try
			{
				action();
			}
			finally
			{
				_canMacroExit = false;
			}
		}

		internal bool ProvideMacroExit(Func<bool> action)
		{
			_canMacroExit = true;
			try
			{
				return action();
			}
			finally
			{
				_canMacroExit = false;
			}
		}

		/// <summary>
		/// Creates the list on first use and always returns true.
		/// </summary>
		internal bool AddMacroExit(RaiseEventTaskAction action, DateTime startTime)
		{
			(_exitData ?? (_exitData = new List<MacroExitData>())).Add(new MacroExitData(action, startTime));
			return true;
		}
	}
}
