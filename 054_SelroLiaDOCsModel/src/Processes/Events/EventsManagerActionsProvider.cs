/*
 * Builds a state process-action record when a process event acts on a state object. It reads the
 * state's name through the current event context, falling back to the object's text form. It
 * gathers the engaged objects and the active action's transition. All of this goes to the
 * process-actions reference taken from the per-process reference storage, and the Context property
 * narrows the base provider's context to the event-context type.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events
{
	internal class EventsManagerActionsProvider : ActionsProvider<ProcessActionReferenceObject>
	{
		internal EventsManagerActionsProvider( ContextProvider<EventContext> contextProvider )
			: base( contextProvider )
		{
		}
		/// <summary>
		/// The constructor hands the base a ContextProvider&lt;EventContext&gt;, so this cast
		/// expects that same provider type in base.Context.
		/// </summary>
		protected new ContextProvider<EventContext> Context
		{
			get { return ( ContextProvider<EventContext> )base.Context; }
		}
		internal StateProcessActionReferenceObject CreateStateProcessAction( ProcessActionContextData contextData, ActiveActionData activeActionData, DateTime dateTime )
		{
			var value = default( string );

			try
			{
				value = Context.Current.GetValue<string>( contextData.ReferenceObject, StateObject.Fields.Name, null );
			}
			catch( Exception exc )
			{
				// When the events manager's exception handler returns false, the original
				// exception is rethrown; otherwise value stays null and the fallback below
				// applies.
				if( !EventsManager.Exceptions.Throw( contextData, exc, true ) )
				{
					throw;
				}
			}

			// Covers both a blank stored name and a handled read failure.
			if( string.IsNullOrEmpty( value ) )
			{
				value = contextData.ReferenceObject.ToString();
			}

			var process = contextData.Process;
			// Only entries marked engaged become ObjectInfo items.
			var objects = activeActionData.ObjectsList.Where( oi => oi.IsEngaged ).Select( ObjectInfo.Create ).ToArray();
			var transition = contextData.ActiveAction.TryGetTransition();
			// The as-cast yields null when the reference object is not a StateObject, and that
			// null is passed on.
			var state = contextData.ReferenceObject as StateObject;

			var reference = ProcessesReferencesStorage.Get<SelroLia.DOCs.Model.References.ProcessActions.ProcessActionsReference>( contextData );

			return reference.CreateStateAction( activeActionData.ActionGuid, objects, transition, value, state, dateTime, process, contextData.ActiveAction );
		}
	}
}
