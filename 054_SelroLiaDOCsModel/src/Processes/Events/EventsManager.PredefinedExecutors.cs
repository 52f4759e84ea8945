/*
 * Stores predefined executors of a process, meaning the user who is to execute each given state.
 * Register either takes the next users from the current ExitStateContextData and writes them at
 * once, or queues a RegisterPredefinedExecutorAction through WorkflowDispatcher. Set converts
 * NextUserInfo into a state-to-user map via TaskManager. It then updates one PredefinedExecutor
 * record per state under the process lock, creating the record when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events
{
	public static partial class EventsManager
	{
		internal static class PredefinedExecutors
		{
			internal static void Register()
			{
				ExitStateContextData data = EventsManager.EventContext.Data as ExitStateContextData;
				if( data == null || data.NextUsers.IsNullOrEmpty() )
				{
					return;
				}

				// The context path writes directly through Set instead of queuing an action.
				Set( data.Process, data.NextUsers );
			}

			internal static void Register( ProcessReferenceObject process, NextUserInfo nextUser )
			{
				if( nextUser == null )
				{
					return;
				}

				Register( process, new NextUserInfo[] { nextUser } );
			}

			internal static void Register( ProcessReferenceObject process, IEnumerable<NextUserInfo> nextUsers )
			{
				if( process == null )
				{
					throw new ArgumentNullException( nameof( process ) );
				}

				if( nextUsers.IsNullOrEmpty() )
				{
					return;
				}

				// A process without a procedure has no states to map users to, so nothing is
				// queued.
				if( process.StorageProcedure == null )
				{
					return;
				}

				RegisterPredefinedExecutorAction action = new RegisterPredefinedExecutorAction( new RegisterPredefinedExecutorActionData( process )
				{
					NextUsers = nextUsers.ToList()
				} );
				if( !WorkflowDispatcher.Register( process.Reference.Connection, action, null ) )
				{
					// A refused dispatcher registration throws a plain Exception.
					throw new Exception( Resources.Strings.Texts.FailedToCreateTaskException );
				}
			}

			internal static void Set( ProcessReferenceObject process, NextUserInfo nextUser )
			{
				if( nextUser == null )
				{
					return;
				}

				Set( process, new NextUserInfo[] { nextUser } );
			}

			internal static void Set( ProcessReferenceObject process, IEnumerable<NextUserInfo> nextUsers )
			{
				if( process == null )
				{
					throw new ArgumentNullException( nameof( process ) );
				}

				if( nextUsers.IsNullOrEmpty() )
				{
					return;
				}

				ProcedureReferenceObject procedure = process.StorageProcedure;
				if( procedure == null )
				{
					return;
				}

				// The map is built outside the lock, and only the writes below are serialized per
				// process.
				Dictionary<StateObject, User> executorsMap = TaskManager.DeserializeNextUsers( procedure, nextUsers );
				lock( ProcessStateLocker.GetLockObject( process ) )
				{
					Set( process, executorsMap );
				}
			}

			internal static void Set( ProcessReferenceObject process, Dictionary<StateObject, User> executorsMap )
			{
				if( executorsMap.IsNullOrEmpty() )
				{
					return;
				}

				// Changes on the process are opened only when the caller has not already opened
				// them, and only then ended or cancelled here.
				bool beginChanges = !process.Changing;
				if( beginChanges )
				{
					ReferenceObjectExtensions.TryActualBeginChanges( ref process, null );
				}

				PredefinedExecutorReference executorReference = process.PredefinedExecutorReference;
				// Refreshes the predefined executors so records stored by other writers are found
				// and not duplicated.
				executorReference.Refresh( true );
				List<PredefinedExecutorReferenceObject> executors = process.PredefinedExecutors.ToList();

				try
				{
					foreach( KeyValuePair<StateObject, User> pair in executorsMap )
					{
						StateObject state = pair.Key;
						User user = pair.Value;
						// A null user leaves any existing record for that state unchanged.
						if( user == null )
						{
							continue;
						}

						Guid stateGuid = state.Guid;
						// Records are matched by state Guid, so each state keeps one predefined
						// executor.
						PredefinedExecutorReferenceObject executor = executors.FirstOrDefault( e => e.State.Value == stateGuid );
						try
						{
							if( executor == null )
							{
								executor = executorReference.CreateReferenceObject( executorReference.Classes.PredefinedExecutor );
								executor.SetState( state );
								// A new record is added to the local list so later lookups in this
								// loop find it.
								executors.Add( executor );
							}
							else
							{
								ReferenceObjectExtensions.TryActualBeginChanges( ref executor, null );
							}

							// An existing record's user is replaced by the new one.
							executor.StorageExecutor = user;
							executor.EndChanges();
						}
						catch
						{
							// A failed record has its changes cancelled; the outer handler then
							// cancels the process changes if this method opened them.
							if( executor != null && executor.Changing )
							{
								executor.CancelChanges();
							}
							throw;
						}
					}

					if( beginChanges )
					{
						process.EndChanges();
					}
				}
				catch
				{
					if( beginChanges && process.Changing )
					{
						process.CancelChanges();
					}
					throw;
				}
			}
		}
	}
}
