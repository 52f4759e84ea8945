/*
 * Keeps the active actions of a workflow process in step with their states. Public Move, Append
 * and Remove wrap a request in a ChangeActiveAction and hand it to WorkflowDispatcher, while the
 * internal overloads of the same names carry out the change from a state context. RegisterAction
 * creates a state process action, stores it on the active action and records it in a map keyed by
 * active action Guid. GetRegisteredAction reads that map for the current event context, and each
 * UnregisterAction overload finishes the process action and drops its entry. Writes to an active
 * action usually take the ProcessStateLocker lock, and Resolve cancels tasks and resolves
 * exceptions before a step is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events
{
	public static partial class EventsManager
	{
		/// <summary>
		/// Статический класс методов для работы с активными действиями.
		/// </summary>
		public static class ActiveActions
		{
			/// <summary>
			/// Guards every read and write of _registeredActions, which all threads share because
			/// the class is static.
			/// </summary>
			private static readonly object _lockLastRegisteredActionObject = new object();
			/// <summary>
			/// Maps an active action Guid to the Guid of the process action last registered for it;
			/// a later RegisterAction for the same active action overwrites the entry and
			/// UnregisterAction removes it.
			/// </summary>
			private static readonly Dictionary<Guid, Guid> _registeredActions = new Dictionary<Guid, Guid>();

			#region Внутренние методы

			#region Методы для пользовательских состояний

			/// <summary>
			/// Регистрирует комментарии к активному действию в состоянии.
			/// </summary>
			/// <param name="data">Объект данных события состояния, при выходе из него.</param>
			internal static void AddComments( ExitStateContextData data )
			{
				ActiveActionReferenceObject    activeAction     = data.ActiveAction;
				ActiveActionData               activeActionData = activeAction.GetData();

				// Delegates with autoSave on, so the data is written as soon as any comment is
				// added.
				AddComments( activeAction, activeActionData, data );
			}
			/// <summary>
			/// Регистрирует комментарии к активному действию в состоянии.
			/// </summary>
			/// <param name="activeAction">Объект справочника активного действия.</param>
			/// <param name="activeActionData">Данные событий активного действия.</param>
			internal static void AddComments( ActiveActionReferenceObject activeAction, ActiveActionData activeActionData, ExitStateContextData data )
			{
				AddComments( activeAction, activeActionData, data, true );
			}
			/// <summary>
			/// Регистрирует комментарии к активному действию в состоянии.
			/// </summary>
			/// <param name="activeAction">Объект справочника активного действия.</param>
			/// <param name="activeActionData">Данные событий активного действия.</param>
			/// <param name="autoSave">Автоматическое сохранение. Если комментарии были добавлены, то сохранит изменения.</param>
			internal static void AddComments( ActiveActionReferenceObject activeAction, ActiveActionData activeActionData, ExitStateContextData data, bool autoSave )
			{
				// The length before adding is kept so the save below runs only when the comments
				// array actually grew; if the count is unchanged, for example when every user
				// comment is empty, nothing is written.
				int lastCommentsSize = activeActionData.Comments.Length;
				// Null or empty comment texts are dropped, and each remaining entry becomes a
				// TaskComment built from its key and value.
				TaskComment[] newComments =
					data.GetUserComments( false )
						.Where( c => !string.IsNullOrEmpty( c.Value ) )
						.Select( c => new TaskComment( c.Key, c.Value ) )
						.ToArray();
				activeActionData.AddComments( newComments );

				if( autoSave && lastCommentsSize != activeActionData.Comments.Length )
				{
					ActiveActionManager.TrySaveData( activeAction, activeActionData );
				}
			}

			#endregion

			/// <summary>
			/// Регистрация действия процесса для активного действия.
			/// </summary>
			/// <param name="contextData">Данные.</param>
			/// <param name="activeActionData">Данные активного действия.</param>
			internal static bool RegisterAction( ProcessActionContextData contextData, ActiveActionData activeActionData, DateTime dateTime )
			{
				// The process action is created first because EnterAction puts it on the context
				// and into the active action data before that data is saved.
				StateProcessActionReferenceObject processAction = EventsManager.Actions.CreateStateProcessAction( contextData, activeActionData, dateTime );
				EnterAction( contextData, activeActionData, processAction );

				lock( _lockLastRegisteredActionObject )
				{
					// Indexer assignment rather than Add, so registering again for the same active
					// action replaces the stored Guid instead of throwing.
					_registeredActions[contextData.ActiveActionGuid] = processAction.Guid;
				}

				// Always returns true; failures surface as exceptions from the calls above, such
				// as the InvalidOperationException EnterAction throws when the context lacks its
				// active action or reference object.
				return true;
			}

			internal static void UnregisterAction( ServerConnection connection, Guid processGuid, Guid activeActionGuid, DateTime dateTime )
			{
				// An empty active action Guid means there is nothing to finish, so neither the
				// process action nor the map is touched.
				if( activeActionGuid == Guid.Empty )
				{
					return;
				}

				// The process action Guid is passed as a delegate, so the lookup of the active
				// action runs only if and when Finish calls it; an active action that is not found
				// yields Guid.Empty.
				ProcessActionsReference.Finish( connection, processGuid,
					() => ProcessesReferencesStorage.GetActiveActionsIfSystem( connection, processGuid, null ).Find( activeActionGuid )?.GetProcessActionGuid() ?? Guid.Empty,
					dateTime );

				lock( _lockLastRegisteredActionObject )
				{
					_registeredActions.Remove( activeActionGuid );
				}
			}

			/// <summary>
			/// Variant for a loaded active action: the process Guid falls back to Guid.Empty when
			/// there is no storage process, and the process action Guid comes from the stored data.
			/// </summary>
			internal static void UnregisterAction( ActiveActionReferenceObject activeAction, DateTime dateTime )
			{
				if( activeAction == null )
				{
					return;
				}

				Guid processGuid = activeAction.StorageProcess?.Guid ?? Guid.Empty;
				ActiveActionData activeActionData = activeAction.GetData();
				ProcessActionsReference.Finish( activeAction.Reference.Connection, processGuid, activeActionData.ActionGuid, dateTime );

				lock( _lockLastRegisteredActionObject )
				{
					_registeredActions.Remove( activeAction.Guid );
				}
			}

			/// <summary>
			/// Variant run from an event context; for a state where the user decides,
			/// IsStateExecuting is cleared before the process action is finished.
			/// </summary>
			internal static void UnregisterAction( ProcessActionContextData contextData, DateTime dateTime, bool useSync )
			{
				if( contextData == null )
				{
					return;
				}

				ActiveActionReferenceObject activeAction = contextData.ActiveAction;
				if( activeAction == null )
				{
					return;
				}

				ActiveActionData activeActionData = activeAction.GetData();
				if( contextData is StateContextData stateData && stateData.State != null && stateData.State.IsUserDecides )
				{
					// useSync is passed through and decides whether this save takes the process
					// state lock.
					SetStateExecutingMode( contextData.ProcessGuid, activeAction, activeActionData, false, useSync );
				}

				ProcessActionsReference.Finish( activeAction.Reference.Connection, contextData.ProcessGuid, activeActionData.ActionGuid, dateTime );

				lock( _lockLastRegisteredActionObject )
				{
					_registeredActions.Remove( activeAction.Guid );
				}
			}

			/// <summary>
			/// Saves only on a real change: a null active action or an unchanged flag returns
			/// early, so repeated calls with the same value cause no write.
			/// </summary>
			private static void SetStateExecutingMode( Guid processGuid, ActiveActionReferenceObject activeAction, ActiveActionData activeActionData, bool isStateExecuting, bool useSync )
			{
				if( activeAction == null || activeActionData.IsStateExecuting == isStateExecuting )
				{
					return;
				}

				activeActionData.IsStateExecuting = isStateExecuting;
				if( useSync )
				{
					// With useSync the save is serialized with other writes guarded by the lock
					// for this process and active action; without it the save runs directly.
					lock( ProcessStateLocker.GetLockObject( processGuid, activeAction ) )
					{
						ActiveActionManager.TrySaveData( activeAction, activeActionData );
					}
				}
				else
				{
					ActiveActionManager.TrySaveData( activeAction, activeActionData );
				}
			}

			private static void EnterAction( ProcessActionContextData contextData, ActiveActionData activeActionData, ProcessActionReferenceObject action )
			{
				// The context receives the process action before the checks below, so it stays set
				// even when one of them throws.
				contextData.ProcessAction = action;
				// Both objects are required; a missing one fails with an InvalidOperationException
				// whose message names the property.
				ActiveActionReferenceObject activeAction = contextData.ActiveAction ?? throw new InvalidOperationException( "ActiveAction" );
				ReferenceObject step = contextData.ReferenceObject ?? throw new InvalidOperationException( "ReferenceObject" );

				lock( ProcessStateLocker.GetLockObject( contextData.ProcessGuid, activeAction ) )
				{
					// The executing flag, the action reference, the data save and the step change
					// are applied together inside one Modify call while the process state lock is
					// held.
					activeAction.Modify( aa =>
					{
						activeActionData.IsStateExecuting = true;
						activeActionData.Action = action;
						aa.SaveData( activeActionData );
						// The active action's step becomes the state identified by the context's
						// reference object.
						aa.ChangeStepTypeToState( step.Guid );
					}, true, false, false );
				}
			}

			/// <summary>
			/// Returns the Guid RegisterAction stored for the active action of the current
			/// EventContext, or Guid.Empty if none is registered; the cast throws
			/// InvalidCastException when the context data is of another type.
			/// </summary>
			internal static Guid GetRegisteredAction()
			{
				ProcessActionContextData contextData = (ProcessActionContextData)EventsManager.EventContext.Data;
				lock( _lockLastRegisteredActionObject )
				{
					Guid actionGuid;
					return _registeredActions.TryGetValue( contextData.ActiveActionGuid, out actionGuid ) ? actionGuid : Guid.Empty;
				}
			}

			#endregion

			/// <summary>
			/// Queues a move of an existing active action to newState with optional next objects
			/// and a comment by the connection's user; both arguments are required. A system
			/// connection registers through RegisterSequence, any other through Register, and the
			/// dispatcher's result is returned.
			/// </summary>
			public static bool Move( ActiveActionReferenceObject activeAction, StateObject newState, List<ObjectInfo> nextObjects = null, string comment = null )
			{
				if( activeAction == null )
				{
					throw new ArgumentNullException( nameof( activeAction ) );
				}
				if( newState == null )
				{
					throw new ArgumentNullException( nameof( newState ) );
				}

				ServerConnection connection = activeAction.Reference.Connection;
				User user = connection.ClientView.GetUser();
				ChangeActiveAction action = new ChangeActiveAction( new ExitStateContextData( newState, activeAction )
				{
					NextObjects = nextObjects,
					Comments = CommentInfo.Make( user, comment, true )
				} );

				if( connection.IsSystem )
				{
					return WorkflowDispatcher.RegisterSequence( connection, action, null );
				}

				return WorkflowDispatcher.Register( connection, action, null );
			}

			/// <summary>
			/// Like Move, but the exit context has no active action and names the process instead;
			/// the connection is taken from newState's reference, not from the process.
			/// </summary>
			public static bool Append( ProcessReferenceObject process, StateObject newState, List<ObjectInfo> nextObjects = null, string comment = null )
			{
				if( process == null )
				{
					throw new ArgumentNullException( nameof( process ) );
				}
				if( newState == null )
				{
					throw new ArgumentNullException( nameof( newState ) );
				}

				ServerConnection connection = newState.Reference.Connection;
				User user = connection.ClientView.GetUser();
				ChangeActiveAction action = new ChangeActiveAction( new ExitStateContextData( newState )
				{
					Process = process,
					NextObjects = nextObjects,
					Comments = CommentInfo.Make( user, comment, true )
				} );

				if( connection.IsSystem )
				{
					return WorkflowDispatcher.RegisterSequence( connection, action, null );
				}

				return WorkflowDispatcher.Register( connection, action, null );
			}

			/// <summary>
			/// Queues removal of the active action through a ChangeProcessActionActionData context,
			/// dispatched the same way as Move.
			/// </summary>
			public static bool Remove( ActiveActionReferenceObject activeAction )
			{
				if( activeAction == null )
				{
					throw new ArgumentNullException( nameof( activeAction ) );
				}

				ServerConnection connection = activeAction.Reference.Connection;
				ChangeActiveAction action = new ChangeActiveAction( new ChangeProcessActionActionData( activeAction ) );

				if( connection.IsSystem )
				{
					return WorkflowDispatcher.RegisterSequence( connection, action, null );
				}

				return WorkflowDispatcher.Register( connection, action, null );
			}

			/// <summary>
			/// Creates and saves a new active action pointing at the context's state, then enters
			/// that state; nothing happens without a process or state, or when the state's class is
			/// an exception.
			/// </summary>
			internal static void Append( StateContextData contextData )
			{
				ServerConnection connection = contextData.Connection;
				ProcessReferenceObject process = contextData.Process;
				StateObject newState = contextData.State;
				if( process == null || newState == null || newState.Class.IsException )
				{
					return;
				}

				ActiveActionReferenceObject activeAction = process.ActiveActionsReference.CreateReferenceObject();
				ActiveActionData activeActionData = new ActiveActionData( connection );
				// Only an exit context carries user comments and next objects; otherwise the new
				// data is saved as constructed.
				if( contextData is ExitStateContextData exitData )
				{
					TaskComment[] newComments =
						exitData.GetUserComments( false )
							.Where( c => !string.IsNullOrEmpty( c.Value ) )
							.Select( c => new TaskComment( c.Key, c.Value ) )
							.ToArray();
					activeActionData.AddComments( newComments );
					activeActionData.ObjectsList = exitData.NextObjects;
				}

				// All fields are set inside TryEndChanges, and a failed SaveData throws from
				// inside the callback instead of leaving the new object without data.
				activeAction.TryEndChanges( aa =>
				{
					activeAction.StorageProcess = process;
					activeAction.ActiveStepType = ActiveActionReferenceObject.StepTypes.State;
					activeAction.StepGuid.Value = newState.Guid;
					activeAction.Name.Value = Resources.Strings.Texts.ActiveActionDefaultName;
					if( !activeAction.SaveData( activeActionData ) )
					{
						throw new InvalidOperationException();
					}
				} );

				// The state is entered only after the active action exists with its data saved.
				newState.Enter( activeAction );
			}

			/// <summary>
			/// Moves an existing active action: Resolve first cancels tasks and resolves exceptions
			/// of the old step, then the step change is written under the process state lock, and
			/// finally the new state is entered.
			/// </summary>
			internal static void Move( StateContextData contextData )
			{
				ProcessReferenceObject process = contextData.Process;
				ActiveActionReferenceObject activeAction = contextData.ActiveAction;
				StateObject newState = contextData.State;
				ActiveActionData activeActionData = activeAction.GetData();

				Resolve( process, activeAction, activeActionData );

				lock( ProcessStateLocker.GetLockObject( process, activeAction ) )
				{
					activeAction.Modify( aa =>
					{
						aa.ChangeStepTypeToState( newState.Guid );
						if( contextData is ExitStateContextData exitData )
						{
							TaskComment[] newComments =
								exitData.GetUserComments( false )
									.Where( c => !string.IsNullOrEmpty( c.Value ) )
									.Select( c => new TaskComment( c.Key, c.Value ) )
									.ToArray();
							activeActionData.AddComments( newComments );
							activeActionData.ObjectsList = exitData.NextObjects;
							// Data is saved only on the exit path; for other contexts only the
							// step changes.
							activeAction.SaveData( activeActionData );
						}
					}, true, false, false );
				}

				newState.Enter( activeAction );
			}

			/// <summary>
			/// Deletes the active action unless its data is exception data or it is the last
			/// non-exception active action, so this path never removes the process's last regular
			/// one.
			/// </summary>
			internal static void Remove( ChangeProcessActionActionData contextData )
			{
				ProcessReferenceObject process = contextData.Process;
				ActiveActionReferenceObject activeAction = contextData.ActiveAction;
				if( process == null || activeAction == null )
				{
					return;
				}

				ActiveActionData activeActionData = activeAction.GetData();
				if( activeActionData is ActiveActionExceptionData )
				{
					return;
				}

				// Example: two regular active actions plus one exception action count as 2, so
				// deletion goes ahead; a single regular one counts as 1 and is kept.
				if( process.ActiveActions.AsList.Count( aa => !( aa.GetData() is ActiveActionExceptionData ) ) <= 1 )
				{
					return;
				}

				Resolve( process, activeAction, activeActionData );

				lock( ProcessStateLocker.GetLockObject( process, activeAction ) )
				{
					activeAction.Delete();
				}
			}

			/// <summary>
			/// Cleans up an active action before it leaves its step or is deleted; task
			/// cancellation for the data's process action is started whatever the step type.
			/// </summary>
			private static void Resolve( ProcessReferenceObject process, ActiveActionReferenceObject activeAction, ActiveActionData data )
			{
				TaskManager.CancelProcessActionTasksAsync( process.Reference.Connection, process, data.ActionGuid, default( DescriptionFormatType ), null );

				switch( activeAction.ActiveStepType )
				{
					case ActiveActionReferenceObject.StepTypes.State:
						StateObject state = activeAction.TryGetState();
						// An exception state returns here, which also skips the Unregister call at
						// the end.
						if( state is ExceptionObject )
						{
							return;
						}

						state?.ResolveExceptions( activeAction, Guid.Empty, default( DescriptionFormatType ), null );
						// Leaving a process initiation state terminates, with its children, the
						// process stored on the first RunProcessAction child of the recorded
						// process action.
						if( state is ProcessInitiationObject )
						{
							ProcessActionReferenceObject action = data.Action;
							ProcessReferenceObject childProcess = action?.Children.OfType<RunProcessActionReferenceObject>().FirstOrDefault()?.StorageProcess;
							childProcess?.TerminateWithChilds( null );
						}
						break;

					case ActiveActionReferenceObject.StepTypes.Transition:
						activeAction.TryGetTransition()?.ResolveExceptions( activeAction, Guid.Empty, default( DescriptionFormatType ), null );
						break;
				}

				// Reached for a regular state, a transition or any other step type.
				EventsManager.Unregister( activeAction );
			}
		}
	}
}
