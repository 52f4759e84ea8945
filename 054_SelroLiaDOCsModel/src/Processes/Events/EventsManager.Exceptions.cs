/*
 * Turns errors and warnings raised during a process into exception handling. Throw wraps the
 * exception in a NativeException and registers an ExceptionTaskAction with WorkflowDispatcher, and
 * Handle runs when that task is processed. Handle reloads the process with its procedure and
 * passes to NativeExceptionHandler when there is no process or procedure, or when the process has
 * finished. Otherwise it notifies the procedure or state and picks exception states. For each
 * exception state it resolves the executors, falls back to the process owner, and enters the state
 * with a new exception active action for users not already handled by an earlier state. When no
 * exception states exist at all, a default handler is used instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events
{
	public static partial class EventsManager
	{
		public static class Exceptions
		{
			public static bool Throw( NativeException exception, EventContextData data, DateTime? dateTime = null )
			{
				if( data == null )
				{
					throw new ArgumentNullException( nameof( data ) );
				}

				// An exception raised while already in an exception-class state terminates the
				// process instead of raising another exception.
				if( data is StateContextData stateData && stateData.State.Class.IsException )
				{
					return stateData.Process.Terminate( null );
				}

				ServerConnection connection = data.Connection;
				ExceptionTaskAction action = new ExceptionTaskAction( new ExceptionContextData( exception, data ) );
				if( connection.IsSystem )
				{
					return WorkflowDispatcher.RegisterSequence( connection, action, dateTime );
				}

				return WorkflowDispatcher.Register( connection, action, dateTime );
			}

			public static bool Throw( EventContextData data, Exception exception, bool isWarning = false, Guid exceptionStateGuid = default( Guid ), DateTime? dateTime = null )
			{
				// An exception marked with MacroIgnoreException counts as handled, so true is
				// returned and nothing is queued.
				if( MacroIgnoreException.ContainsIn( exception ) )
				{
					return true;
				}

				return Throw( NativeException.Get( data, exception, exceptionStateGuid, isWarning ), data, dateTime );
			}

			internal static void Handle( ExceptionWrapper wrapper, NativeException.Type exceptionType, EventContextData data, Guid exceptionStateGuid )
			{
				if( wrapper == null )
				{
					throw new ArgumentNullException( nameof( wrapper ) );
				}

				// Only a context created here is disposed in finally; a caller's context is left
				// for the caller.
				EventContextData createdData = null;
				try
				{
					if( data == null )
					{
						createdData = new EventContextData( wrapper.Connection );
						data = createdData;
					}
					else
					{
						// Reloads the process with its procedure and the VariablesData and
						// NativeException fields, which the handling below reads.
						data.ReloadProcess( loadSettings =>
						{
							( (LoadSettings)loadSettings.AddRelation( ProcessReferenceObject.Relations.Procedure ) )
								.AddParameters( new Guid[] { ProcedureReferenceObject.FieldKeys.VariablesData, ProcedureReferenceObject.FieldKeys.NativeException } );
						}, true );
					}

					ProcessReferenceObject process = data.Process;
					if( process?.StorageProcedure == null )
					{
						HandleNoProcessOrProcedure( wrapper, process );
						return;
					}

					// A completed or terminated process cannot enter exception states, so its
					// exception is handled outside the process.
					switch( process.StatusType )
					{
						case ProcessReferenceObject.StatusTypes.Completed:
						case ProcessReferenceObject.StatusTypes.Terminated:
							HandleOutOfProcess( wrapper, process );
							return;
					}

					ExceptionObject[] exceptionStates = GetExceptionObjects( process, exceptionStateGuid );
					Handle( wrapper, exceptionType, data, exceptionStates );
				}
				finally
				{
					createdData?.Dispose();
				}
			}

			private static void Handle( ExceptionWrapper wrapper, NativeException.Type exceptionType, EventContextData data, ExceptionObject[] exceptionStates )
			{
				ReferenceObject referenceObject = data.ReferenceObject;
				if( referenceObject is ProcedureReferenceObject procedure )
				{
					NotifyAboutException( procedure, exceptionType );
				}
				else if( referenceObject is StateObject state && data is ProcessActionContextData processActionData )
				{
					NotifyAboutException( state, exceptionType, processActionData );
				}

				// Notification has already run at this point, so the procedure or state learns of
				// the exception even when no exception state exists.
				if( exceptionStates.Length != 0 )
				{
					HandleImplementation( wrapper, exceptionType, data, exceptionStates );
					return;
				}

				HandleNoExceptionObject( wrapper, exceptionType, data );
			}

			private static void NotifyAboutException( ProcedureReferenceObject procedure, NativeException.Type exceptionType )
			{
				switch( exceptionType )
				{
					case NativeException.Type.Error:
						procedure.OnException();
						return;
					case NativeException.Type.Warning:
						procedure.OnWarning();
						return;
				}
			}

			private static void NotifyAboutException( StateObject state, NativeException.Type exceptionType, ProcessActionContextData data )
			{
				// Without an active action there is no state step to notify.
				if( data.ActiveActionGuid == Guid.Empty )
				{
					return;
				}

				switch( exceptionType )
				{
					case NativeException.Type.Error:
						state.OnException( data );
						return;
					case NativeException.Type.Warning:
						state.OnWarning( data );
						return;
				}
			}

			private static void HandleImplementation( ExceptionWrapper wrapper, NativeException.Type exceptionType, EventContextData data, ExceptionObject[] exceptionStates )
			{
				ProcessReferenceObject process = data.Process;
				User owner = process.GetOwner();
				// Shared across all exception states, so each user is handed to only the first
				// exception state that lists them.
				List<User> handledUsers = new List<User>();

				foreach( ExceptionObject exceptionState in exceptionStates )
				{
					List<User> users = new List<User>();
					// A context is built per exception state so its executor parameter can be
					// evaluated at runtime.
					StateContextData stateData = new StateContextData( exceptionState )
					{
						Process = process,
						ProcedureGuid = data.ProcedureGuid,
						ActiveAction = ( data as ProcessActionContextData )?.ActiveAction
					};
					EventContext eventContext = new EventContext( exceptionState, stateData );

					IEnumerable<UserReferenceObject> executors;
					// A runtime parameter value overrides the stored executors; a null value
					// yields no executors.
					if( eventContext.ExistParameterValue( exceptionState, ExceptionObject.Relations.Executors ) )
					{
						IEnumerable values = (IEnumerable)eventContext.GetParameterValue( exceptionState, ExceptionObject.Relations.Executors );
						executors = values?.OfType<UserReferenceObject>() ?? Array.Empty<UserReferenceObject>();
					}
					else
					{
						executors = exceptionState.StorageExecutors;
					}

					foreach( UserReferenceObject executor in executors )
					{
						// Expands executors into users, using roles when the state says so, and
						// keeps each user once.
						foreach( User user in process.GetUsers( executor, exceptionState.UseRoles.Value ) )
						{
							if( !users.Any( u => u == user ) )
							{
								users.Add( user );
							}
						}
					}

					User[] executingUsers = users.ToArray();
					// With no executors, the process owner takes the task; with no owner either,
					// this state is skipped.
					if( executingUsers.Length == 0 && owner != null )
					{
						executingUsers = new User[] { owner };
					}

					// Removes users already handled. For example, with state 1 users {A,B} and
					// state 2 users {B,C}, state 2 gets only {C}.
					User[] newUsers = executingUsers.Except( executingUsers.Intersect( handledUsers ) ).ToArray();
					if( newUsers.Length != 0 )
					{
						handledUsers.AddRange( newUsers );
						// ProcessActionContextData is passed on as a BusinessProcessContextData at
						// 1255, so it must be tested first or it would fall into HandleProcess.
						if( data is ProcessActionContextData processActionData )
						{
							HandleActiveAction( wrapper, exceptionType, processActionData, exceptionState, newUsers );
						}
						else if( data is BusinessProcessContextData processData )
						{
							HandleProcess( wrapper, exceptionType, processData, exceptionState, newUsers );
						}
						else
						{
							HandleNoOwner( wrapper, exceptionType, data, newUsers );
						}
					}
				}
			}

			/// <summary>
			/// Creates a new active action at the exception state whose ActiveActionExceptionData
			/// records the context, the wrapper, the exception type, the executor Guids and the
			/// failed process action Guid.
			/// </summary>
			private static void EnterExceptionState( ExceptionWrapper wrapper, NativeException.Type exceptionType, BusinessProcessContextData data, ExceptionObject exceptionState, IEnumerable<User> executingUsers, Guid actionGuid = default( Guid ) )
			{
				ProcessReferenceObject process = data.Process;
				ActiveActionsReference activeActionsReference = ProcessesReferencesStorage.Get<ActiveActionsReference>( data );
				ActiveActionReferenceObject activeAction = activeActionsReference.CreateReferenceObject();

				activeAction.TryEndChanges( aa =>
				{
					activeAction.StorageProcess = process;
					activeAction.StepGuid.Value = exceptionState.Guid;
					activeAction.ActiveStepType = ActiveActionReferenceObject.StepTypes.State;

					ActiveActionExceptionData exceptionData = new ActiveActionExceptionData( wrapper.Connection )
					{
						Data = data,
						Exception = wrapper,
						ExceptionType = exceptionType,
						RuntimeExecutors = executingUsers.Select( u => u.Guid ).ToList(),
						ActionGuid = actionGuid
					};

					// Copies objects, comments and variables from the failing active action, if
					// there is one, so they are kept in the exception step.
					ActiveActionData currentData = ( data as ProcessActionContextData )?.ActiveAction?.GetData();
					if( currentData != null )
					{
						exceptionData.ObjectsList = currentData.ObjectsList;
						exceptionData.Comments = currentData.Comments;
						exceptionData.Variables = currentData.Variables;
					}

					ActiveActionManager.SaveData( ref activeAction, exceptionData );
				} );

				// The process's active actions link is cleared before the exception state is
				// entered with the new active action.
				process.ActiveActionsLink.Clear();
				exceptionState.Enter( activeAction );
			}

			private static void HandleActiveAction( ExceptionWrapper wrapper, NativeException.Type exceptionType, ProcessActionContextData data, ExceptionObject exceptionState, IEnumerable<User> executingUsers )
			{
				ActiveActionReferenceObject activeAction = data.ActiveAction;
				if( activeAction == null )
				{
					HandleNoOwner( wrapper, exceptionType, data, executingUsers );
					return;
				}

				// A process action Guid is kept only when the active action sits on a state, or on
				// a transition that has a target state.
				Guid actionGuid = Guid.Empty;
				StateObject state = activeAction.TryGetState();
				if( state == null )
				{
					BranchObject transition = activeAction.TryGetTransition();
					if( transition != null )
					{
						state = transition.GetTargetState();
					}
				}

				if( state != null )
				{
					actionGuid = data.ProcessActionGuid;
				}

				// Only an error unregisters the original active action; after a warning it keeps
				// running alongside the exception step.
				if( exceptionType == NativeException.Type.Error )
				{
					EventsManager.Unregister( activeAction );
				}

				EnterExceptionState( wrapper, exceptionType, data, exceptionState, executingUsers, actionGuid );
			}

			private static void HandleProcess( ExceptionWrapper wrapper, NativeException.Type exceptionType, BusinessProcessContextData data, ExceptionObject exceptionState, IEnumerable<User> executingUsers )
			{
				EnterExceptionState( wrapper, exceptionType, data, exceptionState, executingUsers );
			}

			private static void HandleNoOwner( ExceptionWrapper wrapper, NativeException.Type exceptionType, EventContextData data, IEnumerable<User> executingUsers )
			{
				NativeExceptionHandler.HandleWithMessage( wrapper, exceptionType, data, executingUsers );
			}

			private static void HandleNoProcessOrProcedure( ExceptionWrapper wrapper, ProcessReferenceObject process = null )
			{
				NativeExceptionHandler.HandleNoProcessOrProcedure( wrapper, process );
			}

			private static void HandleNoExceptionObject( ExceptionWrapper wrapper, NativeException.Type exceptionType, EventContextData data )
			{
				switch( exceptionType )
				{
					case NativeException.Type.Error:
						NativeExceptionHandler.HandleNoExceptionState( wrapper, data.Process, data.ReferenceObject );
						return;
					case NativeException.Type.Warning:
						ExceptionManager.GetExceptionHandler( wrapper.GetExceptionType() )?.HandleWarningNoExceptionState( wrapper, data );
						return;
				}
			}

			private static void HandleOutOfProcess( ExceptionWrapper wrapper, ProcessReferenceObject process )
			{
				NativeExceptionHandler.HandleOutOfProcess( wrapper, process );
			}

			/// <summary>
			/// Picks exception states in this order: the explicit Guid, then the procedure's
			/// NativeException setting, then every exception state of the procedure.
			/// </summary>
			public static ExceptionObject[] GetExceptionObjects( ProcessReferenceObject process, Guid exceptionStateGuid = default( Guid ) )
			{
				ProcedureReferenceObject procedure = process.StorageProcedure;
				StateReference stateReference = procedure.ProcedureStatesReference;

				ExceptionObject[] exceptionStates = FindException( stateReference, exceptionStateGuid );
				if( exceptionStates != null )
				{
					return exceptionStates;
				}

				exceptionStates = FindException( stateReference, procedure.NativeException.Value );
				if( exceptionStates != null )
				{
					return exceptionStates;
				}

				return stateReference.FindByClass<ExceptionObject>( StateTypes.Keys.Exception ).ToArray();
			}

			private static ExceptionObject[] FindException( StateReference stateReference, Guid exceptionStateGuid )
			{
				if( exceptionStateGuid == Guid.Empty )
				{
					return null;
				}

				// A Guid that points to a state other than an exception state yields null, so the
				// search falls through to the next source.
				ExceptionObject exceptionState = stateReference.Find( exceptionStateGuid ) as ExceptionObject;
				if( exceptionState == null )
				{
					return null;
				}

				return new ExceptionObject[] { exceptionState };
			}
		}
	}
}
