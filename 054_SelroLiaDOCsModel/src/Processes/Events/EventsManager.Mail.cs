/*
 * Changes the end date, progress and suspended flag of active actions backed by mail tasks or
 * assignments. End date changes, and progress or suspension changes on non-system connections, are
 * wrapped as ChangeMailTaskAction or ChangeAssignmentAction and passed to
 * WorkflowDispatcher.Register. On a system connection progress and suspension are written at once
 * through the UpdateActiveAction overloads, which derive the value from a mail task or assignment,
 * skip unchanged values and save under the process state lock.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;

namespace SelroLia.DOCs.Model.Processes.Events
{
	public static partial class EventsManager
	{
		public static class Mail
		{
			public static bool ChangeMailTaskEndDate( ActiveActionReferenceObject activeAction, DateTime? endDate )
			{
				if( activeAction == null )
				{
					throw new ArgumentNullException( nameof( activeAction ) );
				}

				ServerConnection connection = activeAction.Reference.Connection;
				// ChangeEndDate marks the date as changed, and a null endDate is sent as
				// DateTime.MinValue.
				ChangeMailTaskAction action = new ChangeMailTaskAction( new ChangeMailActionData( activeAction )
				{
					ChangeEndDate = true,
					EndDate = endDate ?? DateTime.MinValue
				} );
				// There is no direct path for system connections here; the change always goes
				// through Register.
				return WorkflowDispatcher.Register( connection, action, null );
			}

			internal static bool ChangeMailTaskProgress( ProcessMailTask mailTask )
			{
				if( mailTask == null )
				{
					throw new ArgumentNullException( nameof( mailTask ) );
				}

				ActiveActionReferenceObject activeAction = mailTask.Data.ActiveAction;
				// False means nothing was done: there is no active action or it is not stored in a
				// process.
				if( activeAction?.StorageProcess == null )
				{
					return false;
				}

				ServerConnection connection = activeAction.Reference.Connection;
				if( connection.IsSystem )
				{
					// A system connection applies the change synchronously and reports success
					// without the dispatcher.
					UpdateActiveActionProgress( activeAction, mailTask );
					return true;
				}

				// Only the UpdateProgress flag is sent, whereas ChangeAssignmentProgress also
				// carries the value.
				ChangeMailTaskAction action = new ChangeMailTaskAction( new ChangeMailActionData( activeAction ) { UpdateProgress = true } );
				return WorkflowDispatcher.Register( connection, action, null );
			}

			public static bool ChangeAssignmentEndDate( ActiveActionReferenceObject activeAction, DateTime? endDate )
			{
				if( activeAction == null )
				{
					throw new ArgumentNullException( nameof( activeAction ) );
				}

				ServerConnection connection = activeAction.Reference.Connection;
				ChangeAssignmentAction action = new ChangeAssignmentAction( new ChangeAssignmentActionData( activeAction )
				{
					ChangeEndDate = true,
					EndDate = endDate ?? DateTime.MinValue
				} );
				return WorkflowDispatcher.Register( connection, action, null );
			}

			internal static bool ChangeAssignmentProgress( ActiveActionReferenceObject activeAction, double progress )
			{
				if( activeAction?.StorageProcess == null )
				{
					return false;
				}

				ServerConnection connection = activeAction.Reference.Connection;
				if( connection.IsSystem )
				{
					UpdateActiveActionProgress( activeAction, progress );
					return true;
				}

				ChangeAssignmentAction action = new ChangeAssignmentAction( new ChangeAssignmentActionData( activeAction )
				{
					UpdateProgress = true,
					Progress = progress
				} );
				return WorkflowDispatcher.Register( connection, action, null );
			}

			internal static bool ChangeMailTaskSuspended( ProcessMailTask mailTask )
			{
				if( mailTask == null )
				{
					throw new ArgumentNullException( nameof( mailTask ) );
				}

				ActiveActionReferenceObject activeAction = mailTask.Data.ActiveAction;
				if( activeAction?.StorageProcess == null )
				{
					return false;
				}

				// The active action's connection decides the system path here, not the mail
				// account's connection.
				if( activeAction.Reference.Connection.IsSystem )
				{
					UpdateActiveActionSuspended( activeAction, mailTask );
					return true;
				}

				ServerConnection connection = activeAction.Reference.Connection;
				ChangeMailTaskAction action = new ChangeMailTaskAction( new ChangeMailActionData( activeAction ) { UpdateSuspended = true } );
				return WorkflowDispatcher.Register( connection, action, null );
			}

			internal static bool ChangeAssignmentSuspended( ActiveActionReferenceObject activeAction, bool suspended )
			{
				// Returns false, doing nothing, when there is no active action or it has no
				// storage process.
				if( activeAction?.StorageProcess == null )
				{
					return false;
				}

				ServerConnection connection = activeAction.Reference.Connection;
				if( connection.IsSystem )
				{
					UpdateActiveActionSuspended( activeAction, suspended );
					return true;
				}

				ChangeAssignmentAction action = new ChangeAssignmentAction( new ChangeAssignmentActionData( activeAction )
				{
					UpdateSuspended = true,
					Suspended = suspended
				} );
				return WorkflowDispatcher.Register( connection, action, null );
			}

			internal static void UpdateActiveActionProgress( ActiveActionReferenceObject activeAction, ProcessMailTask mailTask )
			{
				double progress = GetMailTaskProgress( mailTask );
				UpdateActiveActionProgress( activeAction, progress );
			}

			internal static void UpdateActiveActionProgress( ActiveActionReferenceObject activeAction, ProcessAssignmentReferenceObject assignment )
			{
				double progress = assignment.PercentComplete.Value;
				UpdateActiveActionProgress( activeAction, progress );
			}

			internal static void UpdateActiveActionProgress( ActiveActionReferenceObject activeAction, double progress )
			{
				if( activeAction == null )
				{
					return;
				}

				// Progress is a fraction from 0 to 1; anything outside throws, with the message as
				// a percentage, so 1.5 reports 150 %.
				if( progress < 0d || progress > 1d )
				{
					throw new InvalidOperationException( string.Format( "Progress: {0} %", progress * 100d ) );
				}

				ActiveActionData activeActionData = activeAction.GetData();
				// Exact comparison; an unchanged value skips both the lock and the save.
				if( activeActionData.Progress == progress )
				{
					return;
				}

				activeActionData.Progress = progress;
				lock( ProcessStateLocker.GetLockObject( activeAction.StorageProcess, activeAction ) )
				{
					ActiveActionManager.TrySaveData( activeAction, activeActionData );
				}
			}

			internal static void UpdateActiveActionSuspended( ActiveActionReferenceObject activeAction, ProcessMailTask mailTask )
			{
				// Suspended when any executor is suspended; an empty executor list gives false.
				bool suspended = mailTask.Executors.Any( e => e.Status == MailTaskStatus.Suspended );
				UpdateActiveActionSuspended( activeAction, suspended );
			}

			internal static void UpdateActiveActionSuspended( ActiveActionReferenceObject activeAction, bool suspended )
			{
				if( activeAction == null )
				{
					return;
				}

				ActiveActionData activeActionData = activeAction.GetData();
				// An unchanged flag returns before locking, so no write happens.
				if( activeActionData.Suspended == suspended )
				{
					return;
				}

				activeActionData.Suspended = suspended;
				lock( ProcessStateLocker.GetLockObject( activeAction.StorageProcess, activeAction ) )
				{
					ActiveActionManager.TrySaveData( activeAction, activeActionData );
				}
			}

			private static double GetMailTaskProgress( ProcessMailTask mailTask )
			{
				MailTaskExecutorCollection executors = mailTask.Executors;
				// Average executor completion turned from percent into a fraction: executors at 50
				// and 100 give 150 / 100 / 2 = 0.75.
				return executors.Sum( e => e.PercentComplete ) / 100d / executors.Count;
			}

			internal static void UpdateAssignmentEndDate( ProcessActionContextData data, DateTime endDate )
			{
				// Sets the end date on the task AssignmentManager finds for the context's active
				// action.
				AssignmentManager.GetActiveActionTask( data ).SetEndDate( endDate );
			}
		}
	}
}
