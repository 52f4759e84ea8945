/*
 * Holds the shared event context provider and the entry points that register and unregister the
 * process action of the current event context. Actions and Context are created lazily with
 * double-checked locking, and EventContext returns the provider's current context, which the
 * nested classes read. Register skips creating a process action when the one stored on the active
 * action is already the one remembered by ActiveActions. UnregisterState resolves the state's
 * tasks and exceptions before unregistering.
 */
using System;

using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Events
{
	public static partial class EventsManager
	{
		private static readonly object _lockActions = new object();
		private static readonly object _lockContext = new object();

		private static EventsManagerActionsProvider _actions;
		private static ContextProvider<EventContext> _context;

		internal static EventsManagerActionsProvider Actions
		{
			get
			{
				// Double-checked locking: the unlocked test avoids the lock after creation, and
				// the locked test stops two threads from both creating the provider.
				if( _actions == null )
				{
					lock( _lockActions )
					{
						if( _actions == null )
						{
							// The actions provider is built on Context, so reading Actions also
							// creates the context provider.
							_actions = new EventsManagerActionsProvider( Context );
						}
					}
				}
				return _actions;
			}
		}

		internal static ContextProvider<EventContext> Context
		{
			get
			{
				if( _context == null )
				{
					lock( _lockContext )
					{
						if( _context == null )
						{
							_context = new ContextProvider<EventContext>();
						}
					}
				}
				return _context;
			}
		}

		internal static EventContext EventContext
		{
			get { return Context.Current; }
		}

		internal static bool Register()
		{
			return Register( DateTime.Now );
		}

		internal static bool Register( DateTime dateTime )
		{
			// Contexts that are not process action contexts have nothing to register, and false is
			// returned.
			ProcessActionContextData contextData = EventContext.Data as ProcessActionContextData;
			if( contextData == null )
			{
				return false;
			}

			ActiveActionData activeActionData = contextData.ActiveAction.GetData();
			// If the stored ActionGuid X matches the entry X held in ActiveActions, the action is
			// already registered and true is returned without creating another.
			if( activeActionData.ActionGuid != Guid.Empty && activeActionData.ActionGuid == ActiveActions.GetRegisteredAction() )
			{
				return true;
			}

			return ActiveActions.RegisterAction( contextData, activeActionData, dateTime );
		}

		internal static void Unregister( bool useSync )
		{
			Unregister( EventContext.Data as ProcessActionContextData, useSync );
		}

		public static void Unregister( ServerConnection connection, Guid processGuid, Guid activeActionGuid )
		{
			ActiveActions.UnregisterAction( connection, processGuid, activeActionGuid, DateTime.Now );
		}

		public static void Unregister( ActiveActionReferenceObject activeAction )
		{
			ActiveActions.UnregisterAction( activeAction, DateTime.Now );
		}

		public static void Unregister( ProcessActionContextData contextData, bool useSync = true )
		{
			ActiveActions.UnregisterAction( contextData, DateTime.Now, useSync );
		}

		internal static void UnregisterState( bool useSync )
		{
			StateContextData stateData = EventContext.Data as StateContextData;
			if( stateData == null )
			{
				// Only state contexts can be unregistered this way; any other type throws with its
				// type name.
				throw new InvalidOperationException( EventContext.Data?.GetType().Name );
			}

			Guid executorGuid = Guid.Empty;
			// Only a user state exit carries the executor, whose Guid is passed on to exception
			// resolution.
			if( stateData is ExitUserStateContextData exitUserStateData )
			{
				executorGuid = exitUserStateData.ExecutorGuid;
			}

			ResolveState( stateData, executorGuid );
			Unregister( useSync );
		}

		internal static void ResolveState( StateContextData data, Guid executorGuid )
		{
			if( data == null )
			{
				return;
			}

			StateObject state = data.State;
			// For a user-decides state, an assignment task is completed first when the process
			// sends assignments, and then the process action's tasks are cancelled.
			if( state.IsUserDecides )
			{
				ServerConnection connection = data.Connection;
				ProcessReferenceObject process = data.Process;
				if( process != null && process.TaskSendMode == TaskSendMode.Assignments )
				{
					AssignmentManager.GetActiveActionTask( data )?.CompleteOnUnregister();
				}

				TaskManager.CancelProcessActionTasksAsync( connection, process, data.ProcessActionGuid, default( DescriptionFormatType ), null );
			}
			else if( state is SummatorObject )
			{
				TaskManager.CancelProcessActionTasksAsync( data.Connection, data.Process, data.ProcessActionGuid, default( DescriptionFormatType ), null );
			}

			// Exceptions are resolved for every state type, not only for the two branches above.
			state.ResolveExceptions( data.ActiveAction, executorGuid, default( DescriptionFormatType ), null );
		}

		public static bool CheckExecuting()
		{
			ActiveActionReferenceObject activeAction = ( EventContext.Data as ProcessActionContextData )?.ActiveAction;
			if( activeAction == null )
			{
				return false;
			}

			return CheckExecuting( activeAction.GetData() );
		}

		public static bool CheckExecuting( ActiveActionData activeActionData )
		{
			if( activeActionData == null )
			{
				throw new ArgumentNullException( nameof( activeActionData ) );
			}

			// An active action counts as executing while its state is executing or it still needs
			// to exit.
			return activeActionData.IsStateExecuting || activeActionData.NeedExit;
		}
	}
}
