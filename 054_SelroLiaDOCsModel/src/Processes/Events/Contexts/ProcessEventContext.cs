using System;
using System.Linq;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts
{
	/// <summary>
	/// Context in which the handlers a procedure holds for one process event (macros, formulas,
	/// variable handlers) run on the procedure, state or branch they are set on.
	/// </summary>
	public class ProcessEventContext : EventContext
	{
		public ProcessEventContext(ReferenceObject referenceObject, EventContextData data, bool needSequence)
			: base(referenceObject, data)
		{
			NeedSequence = needSequence;
		}

		/// <summary>
		/// Asked about an error a handler raised: true marks it handled and the next handler runs;
		/// false or null leaves it to the process's exception handling.
		/// </summary>
		public event Func<Exception, bool?> OnException;

		/// <summary>
		/// Runs the handlers of the event on this context's object. False when a handler failed and
		/// the failure went to the process's exception handling.
		/// </summary>
		public bool RaiseEvent(ProcessEvent processEvent, bool raiseMacroObjects = true, bool raiseFormEvents = true)
		{
			return RaiseCore(processEvent, raiseMacroObjects, raiseFormEvents, out _);
		}

		/// <summary>
		/// Raises the event for the object and data of a running handler's context; its sequencing
		/// flag is carried over.
		/// </summary>
		public static bool RaiseEvent(ProcessEvent processEvent, EventContext context, bool raiseMacroObjects = true, bool raiseFormEvents = true)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			return new ProcessEventContext(context.ReferenceObject, context.Data, context.NeedSequence)
				.RaiseEvent(processEvent, raiseMacroObjects, raiseFormEvents);
		}

		public static bool RaiseEvent(ProcessEvent processEvent, EventContextData data, ReferenceObject referenceObject, bool raiseMacroObjects = true, bool raiseFormEvents = true)
		{
			return new ProcessEventContext(referenceObject, data, true)
				.RaiseEvent(processEvent, raiseMacroObjects, raiseFormEvents);
		}

		internal (bool result, string message) RaiseProcedureEvent(ProcessEvent processEvent)
		{
			var result = RaiseCore(processEvent, true, true, out var message);
			return (result, message);
		}

		private bool RaiseCore(ProcessEvent processEvent, bool raiseMacroObjects, bool raiseFormEvents, out string message)
		{
			if (processEvent == null)
				throw new ArgumentNullException(nameof(processEvent));

			message = null;

			// Events shown in the user's forms run only when the caller asks for them.
			if (processEvent.SupportUI && !raiseFormEvents)
				return true;

			var referenceObject = ReferenceObject;
			var procedure = Data?.Procedure;
			if (referenceObject == null || procedure == null || !processEvent.IsAllow(referenceObject))
				return true;

			var handlers = procedure.ExtendedDataAdapter.GetHandlers(referenceObject, processEvent);
			if (handlers == null || handlers.Count == 0)
				return true;

			// A copy, so a handler that edits the procedure's handlers does not break the loop.
			foreach (var handler in handlers.ToArray())
			{
				try
				{
					handler.Execute(this);
				}
				catch (Exception exception) when (!(exception is MacroException macroException && macroException.Cancel))
				{
					// A macro that stops itself quietly is no failure.
					if (MacroIgnoreException.ContainsIn(exception) || OnException?.Invoke(exception) == true)
						continue;

					message = exception.Message;

					// Handed to the process's exception handling (an exception state, a mail to the
					// owner...); only when nothing takes it does it go to the caller.
					if (!EventsManager.Exceptions.Throw(Data, exception))
						throw;

					return false;
				}
			}

			return true;
		}
	}
}
