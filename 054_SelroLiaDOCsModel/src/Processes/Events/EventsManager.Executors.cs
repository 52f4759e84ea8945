/*
 * Records which users accept, reject or finish a task at an active action's state, and keeps the
 * executor records of user state process actions up to date. The Register overloads resolve an
 * active action from Guids or the current event context and build a RegisterExecutorActionData.
 * ExecuteTask processes that data at once on a system connection, or otherwise queues a
 * RegisterExecutorAction through WorkflowDispatcher. The ...OnProcessAction methods go through
 * ProcessExecutors, which finds each user's unfinished executor or creates one, applies a callback
 * and ends the changes. ProcessExecutors opens and closes the state action's edit session only
 * when the caller had not already opened it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.ProcessActions.Executors;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Events
{
	public static partial class EventsManager
	{
		internal static class Executors
		{
			/// <summary>
			/// The private Register maps Accepted and Canceled to the task event Guids; None maps
			/// to Guid.Empty.
			/// </summary>
			public enum TaskEvent : int
			{
				None = -1,
				Accepted = 0,
				Canceled = 1,
			}

			internal static void Register( IEnumerable<User> executors )
			{
				if( executors == null )
				{
					throw new ArgumentNullException( nameof( executors ) );
				}

				// An empty executor set registers nothing.
				if( !executors.Any() )
				{
					return;
				}

				// Without a process action context on the current event, the executors are not
				// registered.
				if( EventsManager.EventContext?.Data is ProcessActionContextData data )
				{
					Register( data, executors.Select( u => u.Guid ), false, false );
				}
			}

			internal static void Register( Guid processGuid, Guid activeActionGuid, User executor, bool isReject = false, bool updateRuntimeExecutors = false )
			{
				if( executor == null )
				{
					return;
				}

				ServerConnection connection = executor.Reference.Connection;
				Guid[] executorGuids = new Guid[] { executor.Guid };
				// A missing active action throws InvalidOperationException carrying its Guid.
				ActiveActionReferenceObject activeAction = ProcessesReferencesStorage.GetActiveActionsIfSystem( connection, processGuid, null ).Find( activeActionGuid )
					?? throw new InvalidOperationException( string.Format( Resources.Strings.Texts.ActiveActionNotFoundAndGuidObjectFormat, activeActionGuid ) );

				// The state context is built with a null state object and takes its StateGuid from
				// the active action's current step.
				Register( new StateContextData( (StateObject)null, activeAction ) { StateGuid = activeAction.StepGuid.Value }, executorGuids, isReject, updateRuntimeExecutors );
			}

			internal static void Register( User executor, Guid processGuid, Guid transitionStateGuid, Guid transitionGuid )
			{
				if( executor == null )
				{
					return;
				}

				Register( executor.Reference.Connection, processGuid, executor.Guid, transitionStateGuid, transitionGuid );
			}

			internal static void Register( ServerConnection connection, Guid processGuid, Guid executorGuid, BranchObject transition )
			{
				// A null transition gives empty Guids for both the transition and its source
				// state.
				Guid transitionStateGuid = transition?.MasterObject.Guid ?? Guid.Empty;
				Guid transitionGuid = transition != null ? transition.Guid : Guid.Empty;
				Register( connection, processGuid, executorGuid, transitionStateGuid, transitionGuid );
			}

			internal static void Register( ServerConnection connection, Guid processGuid, Guid executorGuid, Guid transitionStateGuid, Guid transitionGuid )
			{
				if( executorGuid == Guid.Empty )
				{
					return;
				}

				// The active action comes from the current event context; processGuid is only used
				// to look it up.
				if( EventsManager.EventContext?.Data is ProcessActionContextData data )
				{
					Guid activeActionGuid = data.ActiveActionGuid;
					if( activeActionGuid == Guid.Empty )
					{
						return;
					}

					ActiveActionReferenceObject activeAction = ProcessesReferencesStorage.GetActiveActionsIfSystem( connection, processGuid, null ).Find( activeActionGuid )
						?? throw new InvalidOperationException( string.Format( Resources.Strings.Texts.ActiveActionNotFoundAndGuidObjectFormat, activeActionGuid ) );

					Register( activeAction, executorGuid, transitionStateGuid, transitionGuid );
				}
			}

			internal static void Register( ActiveActionReferenceObject activeAction, Guid executorGuid, BranchObject transition )
			{
				Guid transitionStateGuid = transition?.MasterObject.Guid ?? Guid.Empty;
				Guid transitionGuid = transition != null ? transition.Guid : Guid.Empty;
				Register( activeAction, executorGuid, transitionStateGuid, transitionGuid );
			}

			/// <summary>
			/// Registers a finished execution, with IsFinish set, the transition's source state as
			/// StateGuid and the transition as SolutionGuid.
			/// </summary>
			internal static void Register( ActiveActionReferenceObject activeAction, Guid executorGuid, Guid transitionStateGuid, Guid transitionGuid )
			{
				if( activeAction == null )
				{
					throw new ArgumentNullException( nameof( activeAction ) );
				}

				if( executorGuid == Guid.Empty )
				{
					return;
				}

				StateContextData contextData = new StateContextData( (StateObject)null, activeAction ) { StateGuid = activeAction.StepGuid.Value };
				// The action data is disposed once ExecuteTask returns, whether it ran at once or
				// was queued.
				using( RegisterExecutorActionData actionData = new RegisterExecutorActionData( contextData.Connection )
				{
					ActionGuid = contextData.ProcessActionGuid,
					SubData = contextData,
					Users = new Guid[] { executorGuid },
					ProcessGuid = contextData.ProcessGuid,
					ProcedureGuid = contextData.ProcedureGuid,
					AcceptingTime = DateTime.Now,
					IsFinish = true,
					StateGuid = transitionStateGuid,
					SolutionGuid = transitionGuid
				} )
				{
					ExecuteTask( actionData );
				}
			}

			private static void Register( ProcessActionContextData data, IEnumerable<Guid> executors, bool isReject = false, bool updateRuntimeExecutors = false )
			{
				// A rejection raises the task-canceled event, and anything else the task-accepted
				// event.
				TaskEvent taskEvent = isReject ? TaskEvent.Canceled : TaskEvent.Accepted;
				using( RegisterExecutorActionData actionData = new RegisterExecutorActionData( data.Connection )
				{
					ActionGuid = data.ProcessActionGuid,
					SubData = data,
					Users = executors.ToArray(),
					ProcessGuid = data.ProcessGuid,
					ProcedureGuid = data.ProcedureGuid,
					AcceptingTime = DateTime.Now,
					UpdateRuntimeExecutors = updateRuntimeExecutors
				} )
				{
					Guid eventGuid;
					switch( taskEvent )
					{
						case TaskEvent.Accepted:
							eventGuid = ProcessEventsProvider.TaskAcceptedEvent.Guid;
							break;
						case TaskEvent.Canceled:
							eventGuid = ProcessEventsProvider.TaskCanceledEvent.Guid;
							break;
						default:
							eventGuid = Guid.Empty;
							break;
					}

					ExecuteTask( actionData, eventGuid );
				}
			}

			internal static void UpdateExecutorsOnProcessAction( UserStateProcessActionReferenceObject stateAction, IEnumerable<User> executors, bool enableQueue = false )
			{
				if( stateAction == null )
				{
					throw new ArgumentNullException( nameof( stateAction ) );
				}
				if( executors == null )
				{
					throw new ArgumentNullException( nameof( executors ) );
				}

				// Clears IsRejected on each listed user's unfinished executor, creating the
				// executor when missing.
				ProcessExecutors( stateAction, executors, enableQueue, ( e, u ) =>
				{
					e.IsRejected.Value = false;
				} );
			}

			internal static void FinishExecutorOnProcessAction( UserStateProcessActionReferenceObject stateAction, User executor, BranchObject solution, DateTime solutionEndTime, bool enableQueue = false )
			{
				if( stateAction == null )
				{
					throw new ArgumentNullException( nameof( stateAction ) );
				}
				if( executor == null )
				{
					throw new ArgumentNullException( nameof( executor ) );
				}

				// Stores the solution name (empty for no solution) and the end time, which closes
				// this executor to later ProcessExecutors calls.
				ProcessExecutors( stateAction, new User[] { executor }, enableQueue, ( e, u ) =>
				{
					e.SolutionName.Value = solution?.Name.Value ?? string.Empty;
					e.SolutionEndTime.Value = solutionEndTime;
					e.IsRejected.Value = false;
				} );
			}

			internal static void UpdateRuntimeExecutors( ProcessActionContextData data, IEnumerable<Guid> executors )
			{
				if( data == null )
				{
					throw new ArgumentNullException( nameof( data ) );
				}
				if( executors == null )
				{
					throw new ArgumentNullException( nameof( executors ) );
				}

				if( data.ActiveAction == null )
				{
					return;
				}

				ActiveActionData activeActionData = data.ActiveAction.GetData();
				// Replaces the runtime executor list outright rather than merging it with the
				// existing one.
				activeActionData.RuntimeExecutors = executors.ToList();
				EventHandlerHelper.SaveData( activeActionData, data );
			}

			internal static void CancelExecutorsWithSkipOnProcessAction( UserStateProcessActionReferenceObject stateAction, IEnumerable<User> skipExecutors, bool enableQueue = false )
			{
				if( stateAction == null )
				{
					throw new ArgumentNullException( nameof( stateAction ) );
				}
				if( skipExecutors == null )
				{
					throw new ArgumentNullException( nameof( skipExecutors ) );
				}

				ExecutorsReference executorsReference = (ExecutorsReference)stateAction.ExecutorsLink.LinkReference;
				// Collects every distinct user with an executor on the action, except those in
				// skipExecutors, and marks their unfinished executors as rejected.
				User[] users = executorsReference.Objects.AsList
					.Select( e => e.StorageUser )
					.Where( u => u != null )
					.Distinct()
					.Where( u => !skipExecutors.Contains( u ) )
					.ToArray();

				ProcessExecutors( stateAction, users, enableQueue, ( e, u ) =>
				{
					e.IsRejected.Value = true;
				} );
			}

			private static void ExecuteTask( RegisterExecutorActionData data, Guid eventGuid = default( Guid ) )
			{
				// A system connection registers the executor synchronously; other connections
				// queue the action and throw when the dispatcher refuses it.
				if( data.Connection.IsSystem )
				{
					RegisterExecutorAction.Process( data, eventGuid );
					return;
				}

				RegisterExecutorAction action = new RegisterExecutorAction( data ) { EventGuid = eventGuid };
				if( !WorkflowDispatcher.Register( data.Connection, action, null ) )
				{
					throw new InvalidOperationException( Resources.Strings.Texts.FailedToCreateTaskException );
				}
			}

			/// <summary>
			/// Applies a callback to each user's unfinished executor, creating the executor when
			/// the user has none.
			/// </summary>
			private static void ProcessExecutors( UserStateProcessActionReferenceObject stateAction, IEnumerable<User> users, bool enableQueue, Action<ExecutorReferenceObject, User> onProcessExecutorAction = null )
			{
				if( !users.Any() )
				{
					return;
				}

				// Remembers whether the caller already opened changes, so this method ends or
				// cancels only what it opened itself.
				bool wasChanging = stateAction.Changing;
				if( !wasChanging )
				{
					ReferenceObjectExtensions.TryActualBeginChanges( ref stateAction, null );
				}

				ExecutorsReference executorsReference = (ExecutorsReference)stateAction.ExecutorsLink.LinkReference;
				// Refreshes the executors reference so the search below sees executors stored by
				// other writers.
				executorsReference.Refresh( true );
				ClassObject executorType = executorsReference.Classes.Find( ExecutorTypes.Keys.ExecutorType );

				try
				{
					// Filters for the given user and an empty SolutionEndTime, so only unfinished
					// executors match.
					using( Filter filter = new Filter( executorsReference.ParameterGroup ) )
					{
						ReferenceObjectTerm userTerm = new ReferenceObjectTerm( filter.Terms ) { Operator = ComparisonOperator.Equal };
						ParameterGroup userGroup = ( (ParameterGroupManager)executorsReference.ParameterGroup ).FindRelation( ExecutorReferenceObject.RelationKeys.User );
						userTerm.Path.AddGroup( userGroup );
						filter.Terms.AddTerm( executorsReference.ParameterGroup[ExecutorReferenceObject.FieldKeys.SolutionEndTime], ComparisonOperator.IsNull, null, Array.Empty<ParameterGroup>() );

						foreach( User user in users )
						{
							// One filter is reused for all users; only the user term's value
							// changes per iteration.
							userTerm.Value = user;
							// The first unfinished executor of the user is used, or a new one when
							// none matches.
							ExecutorReferenceObject executor = executorsReference.Find( filter, 1, null ).FirstOrDefault() as ExecutorReferenceObject
								?? executorsReference.CreateReferenceObject( executorType );
							try
							{
								// A new executor gets the user, while an existing executor with a
								// solution end time is skipped.
								if( executor.IsAdded )
								{
									executor.StorageUser = user;
								}
								else if( !executor.SolutionEndTime.IsEmpty )
								{
									continue;
								}

								if( onProcessExecutorAction != null )
								{
									// Changes are opened before the callback so its field writes
									// can be ended below.
									ReferenceObjectExtensions.TryActualBeginChanges( ref executor, null );
									onProcessExecutorAction( executor, user );
								}

								if( executor.Changing )
								{
									executor.EndChanges();
								}
							}
							catch
							{
								// A failed executor has its changes cancelled before the exception
								// is rethrown to the outer handler.
								if( executor.Changing )
								{
									executor.CancelChanges();
								}
								throw;
							}
						}
					}

					// The state action's changes are ended only when this method opened them,
					// through the request queue when enableQueue is set.
					if( !wasChanging )
					{
						if( enableQueue )
						{
							ExecuteRequestQueue.EndChanges( stateAction );
						}
						else
						{
							stateAction.EndChanges();
						}
					}
				}
				catch
				{
					// Any failure cancels the open changes on the state action, even when the
					// caller opened them, and then rethrows.
					if( stateAction.Changing )
					{
						stateAction.CancelChanges();
					}
					throw;
				}
			}
		}
	}
}
