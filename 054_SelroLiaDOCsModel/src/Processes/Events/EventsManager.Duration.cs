/*
 * Applies planned end times to processes and to state process actions. When a date is given, it
 * first passes a duration exception to Exceptions.Throw as a warning. Register handles a single
 * state, routing the exception to the exception state configured on the work, agreement, summator
 * or wait state. RegisterGlobal does the same for a procedure or a work or agreement state, using
 * the global duration exception and the in-process planned end. On a system connection the values
 * are written directly, with process action updates running through ExecuteRequestQueue; otherwise
 * a change action is queued through WorkflowDispatcher. A null date is stored as default(DateTime)
 * via GetValueOrDefault.
 */
using System;

using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events
{
	public static partial class EventsManager
	{
		public static class Duration
		{
			public static void Register( StateContextData data, DateTime startDate, DateTime? endDate )
			{
				// The && binds tighter, so this returns when there is no end date or when a set
				// start date is not before the end. Start 10:00 with end 09:00 is skipped, while a
				// default start never blocks.
				if( !endDate.HasValue || startDate != default( DateTime ) && startDate >= endDate.Value )
				{
					return;
				}

				Register( data, endDate );
			}

			public static void Register( StateContextData data, DateTime? dateTime )
			{
				if( data == null )
				{
					throw new ArgumentNullException( nameof( data ) );
				}

				ActiveActionReferenceObject activeAction = data.ActiveAction ?? throw new ArgumentNullException( "ActiveAction" );
				StateObject state = activeAction.TryGetState();
				// A summator with no date, or a date already past, is ignored entirely, and even
				// its planned end is left unchanged.
				if( state is SummatorObject )
				{
					if( !dateTime.HasValue || DateTime.Now >= dateTime.Value )
					{
						return;
					}
				}

				if( dateTime.HasValue )
				{
					ProcessReferenceObject process = activeAction.StorageProcess;
					Guid exceptionStateGuid;
					// Each supported state type has its own DurationException setting; any other
					// type, including null, throws NotSupportedException.
					if( state is WorkObject work )
					{
						exceptionStateGuid = work.DurationException.Value;
					}
					else if( state is AgreementObject agreement )
					{
						exceptionStateGuid = agreement.DurationException.Value;
					}
					else if( state is SummatorObject summator )
					{
						exceptionStateGuid = summator.DurationException.Value;
					}
					else if( state is WaitActionObject waitAction )
					{
						exceptionStateGuid = waitAction.DurationException.Value;
					}
					else if( state is WaitNotificationObject waitNotification )
					{
						exceptionStateGuid = waitNotification.DurationException.Value;
					}
					else
					{
						throw new NotSupportedException( state?.ToString() ?? "Null state" );
					}

					DurationException exception = new DurationException( process, state, dateTime.Value );
					// Passed as a warning with the configured exception state and the deadline as
					// its time.
					Exceptions.Throw( data, exception, true, exceptionStateGuid, dateTime.Value );
				}

				// Runs with or without a date, so a null date resets the planned end.
				ChangePlanEndTime( data, activeAction, dateTime );
			}

			public static void ChangePlanEndTime( StateContextData data, DateTime? dateTime )
			{
				if( data == null )
				{
					throw new ArgumentNullException( nameof( data ) );
				}

				ActiveActionReferenceObject activeAction = data.ActiveAction ?? throw new ArgumentNullException( "ActiveAction" );
				ChangePlanEndTime( data, activeAction, dateTime );
			}

			private static void ChangePlanEndTime( StateContextData data, ActiveActionReferenceObject activeAction, DateTime? dateTime )
			{
				// A system connection writes the value into the process action itself inside the
				// reference's request queue.
				if( data.Connection.IsSystem )
				{
					ProcessActionsReference reference = ProcessesReferencesStorage.Get<ProcessActionsReference>( data );
					ExecuteRequestQueue.ExecuteReferenceAction( data.Connection, ProcessActionsReference.ReferenceId, () =>
					{
						ProcessActionReferenceObject processAction = reference.Find( data.ProcessActionGuid );
						// User state process actions are tried before duration state actions; any
						// other process action type is left as it is.
						if( processAction is UserStateProcessActionReferenceObject userStateAction )
						{
							ChangePlanEndTime( userStateAction, dateTime, false );
							return;
						}

						if( processAction is DurationStateProcessActionReferenceObject durationStateAction )
						{
							ChangePlanEndTime( durationStateAction, dateTime, false );
						}
					} );
					return;
				}

				// A non-system connection queues a ChangeProcessActionAction instead.
				ChangeProcessActionPlanEndTime( activeAction, dateTime );
			}

			public static void RegisterGlobal( EventContextData data, DateTime? dateTime )
			{
				if( data == null )
				{
					throw new ArgumentNullException( nameof( data ) );
				}

				ProcessReferenceObject process = data.Process;
				ReferenceObject referenceObject = data.ReferenceObject;
				if( dateTime.HasValue )
				{
					Guid exceptionStateGuid;
					Exception exception;
					// A procedure uses its own global duration exception; a state must be a work
					// or an agreement, and anything else throws NotSupportedException.
					if( referenceObject is ProcedureReferenceObject procedure )
					{
						exceptionStateGuid = procedure.DurationException.Value;
						exception = new GlobalDurationException( process, dateTime.Value );
					}
					else if( referenceObject is StateObject state )
					{
						if( state is WorkObject work )
						{
							exceptionStateGuid = work.GlobalDurationException.Value;
						}
						else if( state is AgreementObject agreement )
						{
							exceptionStateGuid = agreement.GlobalDurationException.Value;
						}
						else
						{
							throw new NotSupportedException();
						}

						exception = new GlobalDurationException( process, state, dateTime.Value );
					}
					else
					{
						throw new NotSupportedException();
					}

					Exceptions.Throw( data, exception, true, exceptionStateGuid, dateTime.Value );
				}

				// A procedure context updates the planned end of the whole process.
				if( referenceObject is ProcedureReferenceObject )
				{
					ChangeProcessPlanEndTime( process, dateTime );
					return;
				}

				if( referenceObject is StateObject )
				{
					// A state context must be StateContextData to reach its process action; any
					// other type throws ArgumentException with the type name.
					StateContextData stateData = data as StateContextData;
					if( stateData == null )
					{
						throw new ArgumentException( data.GetType().Name );
					}

					if( data.Connection.IsSystem )
					{
						ProcessActionsReference reference = ProcessesReferencesStorage.Get<ProcessActionsReference>( data );
						ExecuteRequestQueue.ExecuteReferenceAction( data.Connection, ProcessActionsReference.ReferenceId, () =>
						{
							// The cast yields null for anything but a user state process action,
							// and ChangePlanEndTimeInProcess ignores null.
							ChangePlanEndTimeInProcess( reference.Find( stateData.ProcessActionGuid ) as UserStateProcessActionReferenceObject, dateTime, false );
						} );
						return;
					}

					ChangeProcessActionPlanEndTimeInProcess( stateData.ActiveAction, dateTime );
				}
			}

			public static void RegisterGlobal( EventContextData data, DateTime startDate, DateTime? endDate )
			{
				if( !endDate.HasValue || startDate != default( DateTime ) && startDate >= endDate.Value )
				{
					return;
				}

				RegisterGlobal( data, endDate );
			}

			/// <summary>
			/// Returns true on a system connection because the value is written at once; otherwise
			/// it returns the dispatcher's result.
			/// </summary>
			internal static bool ChangeProcessPlanEndTime( ProcessReferenceObject process, DateTime? dateTime )
			{
				if( process == null )
				{
					throw new ArgumentNullException( nameof( process ) );
				}

				if( process.Reference.Connection.IsSystem )
				{
					ChangePlanEndTime( process, dateTime );
					return true;
				}

				ServerConnection connection = process.Reference.Connection;
				ChangeProcessAction action = new ChangeProcessAction( new ChangeProcessActionData( process )
				{
					ChangePlanEndTime = true,
					PlanEndTime = dateTime.GetValueOrDefault()
				} );
				return WorkflowDispatcher.Register( connection, action, null );
			}

			internal static void ChangePlanEndTime( ProcessReferenceObject process, DateTime? dateTime )
			{
				if( process == null )
				{
					return;
				}

				// The process lock keeps this write from interleaving with other process writes.
				lock( ProcessStateLocker.GetLockObject( process ) )
				{
					ReferenceObjectExtensions.ModifyActual( ref process, p =>
					{
						process.PlanEndTime.Value = dateTime.GetValueOrDefault();
					}, true );
				}
			}

			internal static bool ChangeProcessActionPlanEndTime( ActiveActionReferenceObject activeAction, DateTime? dateTime )
			{
				if( activeAction == null )
				{
					throw new ArgumentNullException( nameof( activeAction ) );
				}

				ServerConnection connection = activeAction.Reference.Connection;
				ChangeProcessActionAction action = new ChangeProcessActionAction( new ChangeProcessActionActionData( activeAction )
				{
					ChangePlanEndTime = true,
					PlanEndTime = dateTime.GetValueOrDefault()
				} );
				return WorkflowDispatcher.Register( connection, action, null );
			}

			internal static bool ChangeProcessActionPlanEndTimeInProcess( ActiveActionReferenceObject activeAction, DateTime? dateTime )
			{
				if( activeAction == null )
				{
					throw new ArgumentNullException( nameof( activeAction ) );
				}

				ServerConnection connection = activeAction.Reference.Connection;
				ChangeProcessActionAction action = new ChangeProcessActionAction( new ChangeProcessActionActionData( activeAction )
				{
					ChangePlanEndTimeInProcess = true,
					PlanEndTimeInProcess = dateTime.GetValueOrDefault()
				} );
				return WorkflowDispatcher.Register( connection, action, null );
			}

			/// <summary>
			/// Accepts only state process actions that also expose a planned end through
			/// IDurationStateProcessAction.
			/// </summary>
			internal static void ChangePlanEndTime<TObject>( TObject processAction, DateTime? dateTime, bool enableQueue = false )
				where TObject : StateProcessActionReferenceObject, IDurationStateProcessAction
			{
				if( processAction == null )
				{
					return;
				}

				// ModifyActual is passed false, and the lambda ends changes itself, through
				// ExecuteRequestQueue when enableQueue is set.
				ReferenceObjectExtensions.ModifyActual( ref processAction, pa =>
				{
					( (IDurationStateProcessAction)processAction ).PlanEndTime.Value = dateTime.GetValueOrDefault();
					if( enableQueue )
					{
						ExecuteRequestQueue.EndChanges( processAction );
						return;
					}

					processAction.EndChanges();
				}, false );
			}

			internal static void ChangePlanEndTimeInProcess( UserStateProcessActionReferenceObject processAction, DateTime? dateTime, bool enableQueue = false )
			{
				if( processAction == null )
				{
					return;
				}

				ReferenceObjectExtensions.ModifyActual( ref processAction, pa =>
				{
					// Sets the in-process planned end instead of the action's own planned end.
					processAction.PlanEndTimeInProcess.Value = dateTime.GetValueOrDefault();
					if( enableQueue )
					{
						ExecuteRequestQueue.EndChanges( processAction );
						return;
					}

					processAction.EndChanges();
				}, false );
			}
		}
	}
}
