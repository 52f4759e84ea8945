/*
 * Handles the "End" process state. Enter either exits this state directly or, when the process can
 * finish, exits this active action and then every other active action of the process. Exit
 * refreshes local variables and comments, unregisters, raises the exit-state event and then
 * finishes the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed class EndEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		private const string _enterEventHandlerName = "\"End\" state \"Enter\" event handler";
		private const string _exitEventHandlerName = "\"End\" state \"Exit\" event handler";

		protected override void RegisterDelegates()
		{
			Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.End);
			Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.End);
		}
		public void Enter(EventContext context, StateContextData data)
		{
			Register();

			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context, false))
				return;

			#region Осторожно!!!
			// The state is exited directly in three cases: there is no parent active action, the
			// parent's state is not a ProcessInitiationObject, or that initiation state has a
			// transition map for the End key. If none of these holds, initiationState is not null
			// at the check that follows.
			ActiveActionReferenceObject parentActiveAction = data.Process.StorageParentActiveAction;

			bool finishProcess = parentActiveAction == null;

			ProcessInitiationObject initiationState = finishProcess ?
				null : parentActiveAction.TryGetState() as ProcessInitiationObject;

			if (!finishProcess && initiationState == null)
				finishProcess = true;

			finishProcess = finishProcess || initiationState.ExistTransitionStateMapObject(StateTypes.Keys.End);
			#endregion

			if (finishProcess)
			{
				data.State.Exit(data.ActiveAction);
				return;
			}

			// When CanFinish is false, Enter does nothing more.
			if (data.Process.CanFinish)
			{
				// The list is copied before any Exit runs, and the current action is removed from
				// it so that it is exited only once.
				List<ActiveActionReferenceObject> activeActions = data.Process.StorageActiveActions.ToList();

				activeActions.Remove(data.ActiveAction);

				if (!(data.State.Exit(data.ActiveAction)))
					return;

				foreach (ActiveActionReferenceObject activeAction in activeActions)
				{
					// A false Exit result stops the loop. An active action without a state throws
					// InvalidOperationException.
					if (!(activeAction.TryGetState() ?? throw new InvalidOperationException("Invalid active action")).Exit(activeAction))
						return;
				}
			}
		}
		public void Exit(EventContext context, ExitStateContextData data)
		{
			UpdateLocalVariables(true);
			UpdateComments(true);
			Unregister(true);

			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false))
				return;

			data.Process.Finish(data);
		}
	}
}
