/*
 * Runs the macro attached to a "Macro" process state and then leaves the state. Enter raises the
 * plain enter event, reads the macro reference and method name from the state, runs the macro and
 * starts the exit. Exit updates local variables, next objects and comments, unregisters, raises
 * the exit-state event, applies changes and follows the transitions.
 */
using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed class MacrosEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		private const string _enterEventHandlerName = "\"Macro\" state \"Enter\" event handler";
		private const string _exitEventHandlerName = "\"Macro\" state \"Exit\" event handler";

		protected override void RegisterDelegates()
		{
			Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.Macros);
			Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.Macros);
		}
		public void Enter(EventContext context, StateContextData data)
		{
			Register();

			if (!context.ProvideMacroExit(() =>
						ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterPlainStateEvent, context, false)))
				return;

			MacrosObject macrosObject = (MacrosObject)data.State;

			Macro macrosReference = context.GetToOneValue<Macro>(macrosObject, MacrosObject.Relations.Macros);
			// A missing method name gives null, which is passed to Run as it is.
			string macrosMethod = context.GetValue(macrosObject, MacrosObject.Fields.Method, (string)null);

			try
			{
				// When no macro is linked, nothing runs and the state still proceeds to ExitBegin.
				context.ProvideMacroExit(() => macrosReference?.Run(context, macrosMethod));
			}
			catch (Exception exception)
			{
				// If EventsManager.Exceptions.Throw accepts the exception, Enter returns without
				// starting the exit. Otherwise the original exception is rethrown with its stack
				// intact.
				if (!EventsManager.Exceptions.Throw(data, exception))
					throw;

				return;
			}

			context.ExitBegin(data);
		}
		public void Exit(EventContext context, ExitStateContextData data)
		{
			UpdateLocalVariables(true);
			SetNextObjects(true);
			UpdateComments(true);
			Unregister(true);

			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false))
				return;

			ApplyChanges(data);

			data.ActiveAction.GoTransitions(data);
		}
	}
}
