/*
 * Handles the "Exception" process state, which deals with a failure recorded on an active action.
 * Enter raises the enter-exception event and returns if TryExceptionExitBegin succeeds; otherwise
 * it passes the action's exception data to a handler from ActiveActionManager. Exit updates
 * variables and next users, registers the executor's solutions and records completed-action
 * comments under a lock. It then resolves the stored exception type to an ExceptionHandler and
 * only afterwards raises the exit-state event. ExceptionTrapping wraps a failure in this state,
 * mails it and terminates the process.
 */
using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed class ExceptionEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		private const string _enterEventHandlerName = "\"Exception\" state \"Enter\" event handler";
		private const string _exitEventHandlerName = "\"Exception\" state \"Exit\" event handler";

		protected override void RegisterDelegates()
		{
			Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.Exception);
			Register<EventContext, ExitExceptionContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.Exception);
		}
		public void Enter(EventContext context, StateContextData data)
		{
			Register();

			ProcessEventContext enterStateContext = new ProcessEventContext(context.ReferenceObject, data, false);

			enterStateContext.OnException += EventContext_OnException;

			// The boolean result of the enter event is not checked here, so Enter goes on either
			// way.
			context.ProvideMacroExit(() =>
			{
				ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterExceptionStateEvent, context, false);
			});

			if (context.TryExceptionExitBegin(data))
				return;

			ActiveActionExceptionData activeActionExceptionData = data.ActiveAction.GetData<ActiveActionExceptionData>();

			ActiveActionManager.GetHandler(activeActionExceptionData)
				.Handle(data, activeActionExceptionData);
		}

		/// <summary>
		/// Writes the exception to the dispatcher log and returns true to the raising
		/// ProcessEventContext.
		/// </summary>
		private bool? EventContext_OnException(Exception e)
		{
			WorkflowDispatcherLog.Write(e);
			return true;
		}

		public override bool ExceptionTrapping(MacroContext someContext, Exception exception)
		{
			// Every trapped exception is wrapped first, so whatever is thrown from here is an
			// InvalidTrappingException.
			exception = new InvalidTrappingException(exception);

			// Only an EventContext that carries process data can be handled. Any other context
			// rethrows the wrapped exception.
			ProcessReferenceObject process = (someContext as EventContext)?.Data?.Process;

			if (process != null)
			{
				try
				{
					ServerConnection connection = someContext.Connection;

					User owner = process.GetOwner();

					// The mail goes to the process owner, or to the system administrators when the
					// process has no owner.
					User[] users = owner != null ?
						new User[] { owner } :
						ProcessNativeManager.GetUsersSystemsAdministrators(connection);

					string subject = $"{Resources.Strings.Texts.ExceptionBlockMailCaption} \"{process}\"";

					string body = ExceptionHandlerMailManager.GetBodyHtml(
							String.Format(Resources.Strings.Texts.WorkflowCriticalExceptionMailtBodyFormat,
							process, Environment.NewLine, exception));

					ExceptionHandlerMailManager.SendMessage(users, subject, body, process);

					process.Terminate(null);
				}
				catch
				{
					// If mailing or termination fails, the wrapped exception is thrown instead.
					// True is returned only after both succeed.
					throw exception;
				}
			}
			else
			{
				throw exception;
			}

			return true;
		}

		public void Exit(EventContext context, ExitExceptionContextData data)
		{
			UpdateVariables();
			UpdateLocalVariables(true);
			SetNextObjects(true);

			SetNextUsers();

			ActiveActionReferenceObject activeAction = data.ActiveAction;

			// Without an active action, Exit stops after the variable and user updates above.
			if (activeAction == null)
				return;

			ActiveActionExceptionData activeActionData = activeAction.GetData<ActiveActionExceptionData>();

			// Регистрируем исполнителя в ходе предыдущего шага
			if (data.Solutions.Length > 0 && activeActionData.Data is StateContextData stateContextData)
			{
				foreach (Guid solutionGuid in data.Solutions)
				{
					EventsManager.Executors.Register(activeAction, data.ExecutorGuid,
						stateContextData.StateGuid, solutionGuid);
				}
			}
			else
			{
				EventsManager.Executors.Register(activeAction, data.ExecutorGuid, (BranchObject)null);
			}

			// The lock object is keyed by process guid and active action guid, so writes for the
			// same action are serialized.
			lock (ProcessStateLocker.GetLockObject(data.ProcessGuid, data.ActiveActionGuid))
			{
				// Заполнение таблицы завершенных действий
				EventsManager.ActiveActions.AddComments(activeAction, activeActionData, data);
			}

			// Type.GetType is called with throwOnError false and ignoreCase true. A missing or
			// unknown type name leads to NativeExceptionHandler.
			Type exceptionException = activeActionData.Exception == null ? null :
				Type.GetType(activeActionData.Exception.ExceptionType, false, true);

			ExceptionHandler exceptionHandler = exceptionException == null ?
				null : ExceptionManager.GetExceptionHandler(exceptionException);

			if (exceptionHandler == null)
				exceptionHandler = new NativeExceptionHandler();

			exceptionHandler.Resolve(context, data, activeActionData);

			#region Теперь позволительно работать с ActiveAction
			// The exit event runs only after Resolve, on a new context whose exceptions are logged
			// by EventContext_OnException.
			ProcessEventContext exitStateContext = new ProcessEventContext(context.ReferenceObject, data, false);

			exitStateContext.OnException += EventContext_OnException;

			exitStateContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, true);
			#endregion
		}
	}
}
