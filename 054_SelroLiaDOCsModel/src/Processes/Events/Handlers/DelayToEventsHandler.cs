/*
 * Handles entering and leaving a "Delay to" process state. RegisterDelegates binds Enter and Exit
 * to the DelayTo state key. Enter raises the enter-state event, reads the target date and time,
 * moves the planned end to it and hands that time to the delay object's Exit. Exit refreshes local
 * variables and comments, unregisters, raises the exit-state event, applies changes and follows
 * the transitions.
 */
using System;

using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed class DelayToEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		private const string _enterEventHandlerName = "\"Delay to ...\" state \"Enter\" event handler";
		private const string _exitEventHandlerName = "\"Delay to ...\" state \"Exit\" event handler";

		protected override void RegisterDelegates()
		{
			Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.DelayTo);
			Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.DelayTo);
		}
		public void Enter(EventContext context, StateContextData data)
		{
			Register();

			// When the enter-state event returns false, the plan end time is not touched and the
			// delay object is not exited.
			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context, false))
				return;

			DelayToObject delayToObject = (DelayToObject)context.ReferenceObject;
			// If the DateAndTime field has no value, DateTime.Now is the fallback.
			DateTime delayToDateTime = context.GetValue(delayToObject, DelayToObject.Fields.DateAndTime, DateTime.Now);

			EventsManager.Duration.ChangePlanEndTime(data, delayToDateTime);

			delayToObject.Exit(data.ActiveAction, delayToDateTime);
		}
		public void Exit(EventContext context, ExitStateContextData data)
		{
			UpdateLocalVariables(true);
			UpdateComments(true);
			Unregister(true);

			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false))
				return;

			ApplyChanges(data);

			data.ActiveAction.GoTransitions(data);
		}
	}
}
