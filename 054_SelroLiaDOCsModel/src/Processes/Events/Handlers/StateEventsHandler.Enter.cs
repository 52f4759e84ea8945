using System;

using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed partial class StateEventsHandler
	{
		/// <summary>
		/// Entering a plain state: the step is registered, the enter event's handlers run, and the
		/// state, holding no work, is left at once (as the start state is).
		/// </summary>
		public void Enter(EventContext context, EventContextData data)
		{
			StateContextData stateData = data as StateContextData ?? throw new InvalidOperationException(data?.GetType().Name);

			Register();

			if (!context.ProvideMacroExit(() => ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context)))
				return;

			context.ExitBegin(stateData);
		}

		/// <summary>
		/// Leaving a plain state: variables, next objects and comments are kept, the step is
		/// unregistered, and unless an exit-event handler stops it the changes are applied and the
		/// transitions followed.
		/// </summary>
		public void Exit(EventContext context, EventContextData data)
		{
			ExitStateContextData exitData = data as ExitStateContextData ?? throw new InvalidOperationException(data?.GetType().Name);

			UpdateLocalVariables(true);
			SetNextObjects(true);
			UpdateComments(true);
			Unregister(true);

			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context))
				return;

			ApplyChanges(exitData);
			exitData.ActiveAction.GoTransitions(exitData);
		}
	}
}
