/*
 * Resolves raised exceptions on workflow process steps by deleting the exception active actions,
 * their scheduled server tasks and their pending tasks. Resolve covers a single state or branch
 * and funnels into ResolveCore. ResolveOnIgnore and ResolveOnComplete clean up exceptions tied to
 * one active action or to a set of them. Each path first finds the matching server tasks and
 * deletes them from the dispatcher and the task manager. It then cancels the pending tasks of the
 * affected process actions, finishes those process actions, deletes the active actions and clears
 * the process's active-actions link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;

using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Utils;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	internal static class StepExceptionsManager
	{
		/// <summary>
		/// Passes the state class's exception flag, so a state that is itself an exception step
		/// resolves only the given active action.
		/// </summary>
		public static void Resolve( StateObject state, ActiveActionReferenceObject activeAction, Guid executorGuid,
			ResolveExceptionContext context = null,
			DescriptionFormatType detailedFormat = DescriptionFormatType.Text, string detailedDescription = null )
		{
			if ( state == null )
				throw new ArgumentNullException( nameof( state ) );

			ResolveCore( state.Guid, activeAction, executorGuid, context, detailedFormat, detailedDescription, state.Class.IsException );
		}

		/// <summary>
		/// A branch never counts as an exception class, so this overload always takes the
		/// search-and-delete path in ResolveCore.
		/// </summary>
		public static void Resolve( BranchObject branch, ActiveActionReferenceObject activeAction, Guid executorGuid,
			ResolveExceptionContext context = null,
			DescriptionFormatType detailedFormat = DescriptionFormatType.Text, string detailedDescription = null )
		{
			if ( branch == null )
				throw new ArgumentNullException( nameof( branch ) );

			ResolveCore( branch.Guid, activeAction, executorGuid, context, detailedFormat, detailedDescription );
		}

		/// <summary>
		/// Gathers the exception active actions to remove, deletes matching exception server tasks
		/// (not for exception classes), cancels their process-action tasks, then unregisters and
		/// deletes each one. Nothing happens without an active action that has a storage process.
		/// </summary>
		private static void ResolveCore( Guid stepGuid, ActiveActionReferenceObject activeAction, Guid executorGuid,
			ResolveExceptionContext context, DescriptionFormatType detailedFormat, string detailedDescription, bool isExceptionClass = false )
		{
			if ( activeAction == null )
				return;

			var process = activeAction.StorageProcess;

			if ( process == null )
				return;

			ServerConnection connection = activeAction.Reference.Connection;

			Guid activeActionGuid = activeAction.Guid;
			Guid processGuid = process.Guid;

			ActiveActionReferenceObject[] aas;

			// For an exception-class step the given active action must itself carry exception data
			// and belong to this step; otherwise nothing is resolved.
			if ( isExceptionClass )
			{
				var data = activeAction.GetData() as ActiveActionExceptionData;

				if ( data == null || activeAction.StepGuid != stepGuid )
					return;

				if ( context != null )
				{
					Type exceptionType = data.Exception.GetExceptionType();

					// A context can exclude some exception types; a skipped type leaves the active
					// action untouched.
					if ( context.NeedSkip( exceptionType ) )
						return;
				}

				aas = new[] { activeAction };
			}
			else
			{
				// Otherwise collects every exception active action of the process that was raised
				// for this active action or sits on this step.
				aas = process.StorageActiveActions
					.Where( aa =>
					{
						var data = aa.GetData() as ActiveActionExceptionData;

						if ( data == null )
							return false;

						// `&&` binds tighter than `||`: an entry is rejected only when its context
						// data is missing, or when both its source active action and its step
						// differ. For example, a different step but the same active action is
						// kept.
						if ( !( data.Data is ProcessActionContextData procAData ) || procAData.ActiveActionGuid != activeActionGuid && aa.StepGuid != stepGuid )
							return false;

						if ( context != null )
						{
							Type exceptionType = data.Exception.GetExceptionType();

							if ( context.NeedSkip( exceptionType ) )
								return false;
						}

						return true;
					} )
					.ToArray();
			}

			// Exception server tasks are scheduled only for the non-exception path; they are
			// matched by the source active action, not by step.
			if ( !isExceptionClass )
			{
				ServerTask[] tasks = new ProcessServerTaskManager( connection )
					.GetTasks( processGuid )
					.Where( t =>
					{
						if ( !( t.Action is ExceptionTaskAction action ) )
							return false;

						if ( !( action.Data.SubData is ProcessActionContextData procAData ) || procAData.ActiveActionGuid != activeActionGuid )
							return false;
						
						if ( context != null )
						{
							Type exceptionType = action.Data.Exception.ExceptionWrapper.GetExceptionType();

							if ( context.NeedSkip( exceptionType ) )
								return false;
						}

						return true;
					} )
					.ToArray();

				// Sequence tasks are removed from the dispatcher before the server tasks
				// themselves are deleted; DeleteServerTasks uses the same order.
				WorkflowDispatcher.DeleteSequenceTasks( tasks );
				ServerTaskManager.DeleteTasks( tasks );
			}

			// GetProcessActionGuid is read before the loop below deletes the active actions.
			Guid[] processActionGuids = aas
				.Select( aa => aa.GetProcessActionGuid() )
				.ToArray();

			TaskManager.CancelProcessActionTasksAsync( connection, process, processActionGuids, detailedFormat, detailedDescription );

			foreach ( var aa in aas )
			{
				// On an exception-class step, the executor is recorded against the active action
				// (with no branch) before its events are unregistered.
				if ( isExceptionClass )
				{
					EventsManager.Executors.Register( aa, executorGuid, (BranchObject)null );
				}

				EventsManager.Unregister( aa );
				ActiveActionManager.TryDelete( aa, processGuid );
			}

			// The link is cleared only if at least one active action was deleted.
			if ( aas.Length > 0 )
				process.ActiveActionsLink.Clear();
		}

		/// <summary>
		/// Handles a single active action described by its context: first drops its server tasks,
		/// then cancels its exception tasks and active actions.
		/// </summary>
		public static void ResolveOnIgnore( ProcessActionContextData data )
		{
			BreakServerTasks( data );
			CancelTasks( data );
		}

		public static void ResolveOnComplete( ProcessReferenceObject process, ICollection<ActiveActionReferenceObject> activeActions )
		{
			// The hash set makes the per-task membership tests in both helpers constant-time.
			var activeActionGuids = activeActions.Select( aa => aa.Guid ).ToHashSet();

			BreakServerTasks( process, activeActionGuids );
			CancelTasks( process, activeActions, activeActionGuids );
		}

		/// <summary>
		/// Matches raise-event tasks and exception tasks whose source active action is the one in
		/// the context. Exception tasks without data are skipped through the null-conditional.
		/// </summary>
		private static void BreakServerTasks( ProcessActionContextData data )
		{
			Guid processGuid = data.ProcessGuid;
			Guid activeActionGuid = data.ActiveActionGuid;

			ServerTask[] tasks = LoadServerTasks( data.Connection, processGuid );

			var stTasks = tasks
				.Where( t =>
				{
					return t.Action is RaiseEventTaskAction raiseAction &&
						raiseAction.Data is { } aData && aData.ActiveActionGuid == activeActionGuid;
				} );

			var etTasks = tasks
				.Where( t =>
				{
					if ( !( t.Action is ExceptionTaskAction action ) )
						return false;

					if ( !( action.Data?.SubData is ProcessActionContextData procAData ) || procAData.ActiveActionGuid != activeActionGuid )
						return false;

					return true;
				} );

			DeleteServerTasks( stTasks, etTasks );
		}

		/// <summary>
		/// Set-based twin of the overload above: a task matches when its active action is anywhere
		/// in the given set.
		/// </summary>
		private static void BreakServerTasks( ProcessReferenceObject process, HashSet<Guid> activeActionGuids )
		{
			ServerTask[] tasks = LoadServerTasks( process.Reference.Connection, process.Guid );

			var stTasks = tasks
				.Where( t =>
				{
					return t.Action is RaiseEventTaskAction raiseAction &&
						raiseAction.Data is { } aData && activeActionGuids.Contains( aData.ActiveActionGuid );
				} );

			var etTasks = tasks
				.Where( t =>
				{
					if ( !( t.Action is ExceptionTaskAction action ) )
						return false;

					if ( !( action.Data?.SubData is ProcessActionContextData procAData ) || !activeActionGuids.Contains( procAData.ActiveActionGuid ) )
						return false;

					return true;
				} );

			DeleteServerTasks( stTasks, etTasks );
		}

		/// <summary>
		/// Only tasks whose action is a ProcessesTaskAction are considered by the filters above.
		/// </summary>
		private static ServerTask[] LoadServerTasks( ServerConnection connection, Guid processGuid )
		{
			return new ProcessServerTaskManager( connection )
				.GetTasks( processGuid )
				.Where( t => t.Action is ProcessesTaskAction )
				.ToArray();
		}

		private static void DeleteServerTasks( IEnumerable<ServerTask> stateServerTasks, IEnumerable<ServerTask> exceptionServerTasks )
		{
			// Union drops a task that appears in both sequences, so it is not deleted twice.
			var tasks = stateServerTasks.Union( exceptionServerTasks ).ToArray();

			if ( tasks.Length == 0 )
				return;

			WorkflowDispatcher.DeleteSequenceTasks( tasks );
			ServerTaskManager.DeleteTasks( tasks );
		}

		/// <summary>
		/// Works from the context alone; the process may be null here, which makes
		/// GetExceptionDataCollection query both mail tasks and assignments.
		/// </summary>
		private static void CancelTasks( ProcessActionContextData data )
		{
			ProcessReferenceObject process = data.Process;

			Guid processGuid = data.ProcessGuid;
			Guid activeActionGuid = data.ActiveActionGuid;
			Guid processActionGuid = data.ProcessActionGuid;

			var storage = ProcessesReferencesStorage.GetStorage( data );

			ProcessMailData[] exceptionDataCollection = GetExceptionDataCollection( process, data.Connection, processGuid, storage );

			var exceptionActiveActionsData = GetExceptionActiveActionsData( 
				data.Connection, 
				processGuid, 
				exceptionDataCollection,
				guid => activeActionGuid == guid
			);

			// Passes the context's own process action, so its tasks are cancelled even if no
			// exception active action is found.
			var removingActiveActions = CancelProcessActions( data.Connection, processGuid, process, processActionGuid, exceptionActiveActionsData, exceptionDataCollection );

			// Only this path unregisters events by GUID; the collection overload relies on its
			// callers for that.
			EventsManager.Unregister( data.Connection, processGuid, activeActionGuid );

			DeleteExceptionActiveActions( process, processGuid, removingActiveActions );
		}

		/// <summary>
		/// Uses Guid.Empty as the process action, which CancelProcessActions filters out. The given
		/// active actions are cancelled and deleted together with their exceptions.
		/// </summary>
		private static void CancelTasks( ProcessReferenceObject process, ICollection<ActiveActionReferenceObject> activeActions, HashSet<Guid> activeActionGuids )
		{
			ServerConnection connection = process.Reference.Connection;

			Guid processGuid = process.Guid;

			ProcessMailData[] exceptionDataCollection = GetExceptionDataCollection( process );

			var exceptionActiveActionsData = GetExceptionActiveActionsData( 
				connection, 
				processGuid, 
				exceptionDataCollection,
				guid => activeActionGuids.Contains( guid )
			);

			var removingActiveActions = CancelProcessActions( connection, process.Guid, process, Guid.Empty, exceptionActiveActionsData, exceptionDataCollection, activeActions );

			DeleteExceptionActiveActions( process, processGuid, removingActiveActions );
		}

		/// <summary>
		/// Returns exception active actions named by the cancellable exception tasks, paired with
		/// their exception data, and keeps only those whose context data points to an accepted
		/// source active action.
		/// </summary>
		private static Tuple<ActiveActionReferenceObject, ActiveActionExceptionData>[] GetExceptionActiveActionsData( ServerConnection connection, Guid processGuid,
			ProcessMailData[] exceptionDataCollection, Func<Guid, bool> containsActiveAction )
		{
			if ( exceptionDataCollection.Length == 0 )
				return Array.Empty<Tuple<ActiveActionReferenceObject, ActiveActionExceptionData>>();

			// Empty GUIDs are dropped and duplicates removed before the storage lookup, since
			// several tasks may name the same active action.
			var activeActionGuids = exceptionDataCollection
				.Select( d => d.ActiveActionGuid )
				.Where( g => g != Guid.Empty )
				.Distinct()
				.ToArray();

			return ProcessesReferencesStorage.GetActiveActionsIfSystem( connection, processGuid )
				.Find( activeActionGuids )
				.OfType<ActiveActionReferenceObject>()
				.Select( aa => new Tuple<ActiveActionReferenceObject, ActiveActionExceptionData>( aa, aa.GetData() as ActiveActionExceptionData ) )
				.Where( d => ( d.Item2?.Data as ProcessActionContextData ) is { } procAData && containsActiveAction( procAData.ActiveActionGuid ) )
				.ToArray();
		}

		
		/// <summary>
		/// Returns the active actions to delete: the exception active actions, plus any state
		/// active actions passed in.
		/// </summary>
		private static List<ActiveActionReferenceObject> CancelProcessActions( ServerConnection connection, Guid processGuid, ProcessReferenceObject process, Guid processActionGuid, 
			Tuple<ActiveActionReferenceObject, ActiveActionExceptionData>[] exceptionActiveActionsData, ProcessMailData[] exceptionDataCollection,
			ICollection<ActiveActionReferenceObject> stateActiveActions = null )
		{
			var cancelActiveActions = exceptionActiveActionsData
				.Select( t => t.Item1 )
				.ToList();

			var datas = exceptionDataCollection
				.Select( d => ( d.ActiveActionGuid, d.ProcessActionGuid ) )
				.ToArray();

			// Null when no state active actions are given; the later unions are guarded by the
			// same null check.
			Guid[] stateProcessActionGuids = stateActiveActions?
				.Select( aa => aa.GetData().ActionGuid )
				.ToArray();

			// Example: a seed of G1 and two tasks naming cancelled active actions with process
			// actions P1 and P2 yields {G1, P1, P2}. The Empty seed from ResolveOnComplete is
			// removed by the filter below.
			var processActionGuids = new Guid[] { processActionGuid }
				.Union( datas.Where( p => cancelActiveActions.Any( a => a.Guid == p.ActiveActionGuid ) ).Select( p => p.ProcessActionGuid ) );

			if ( stateActiveActions != null )
				processActionGuids = processActionGuids.Union( stateProcessActionGuids );

			TaskManager.CancelProcessActionTasksAsync( connection, process, processActionGuids.Where( p => p != Guid.Empty ).Distinct().ToList(), DescriptionFormatType.Text, null );

			// Process actions to finish: those named in the exception data, plus the state active
			// actions' actions.
			var invalidActionGuids = exceptionActiveActionsData.Select( d => d.Item2.ActionGuid );

			if ( stateActiveActions != null )
				invalidActionGuids = invalidActionGuids.Union( stateProcessActionGuids );

			var actionGuids = invalidActionGuids
				.Where( g => g != Guid.Empty )
				.ToArray();

			// The reference is loaded only when there is something to finish.
			if ( actionGuids.Length > 0 )
			{
				ProcessActionsReference reference = ProcessesReferencesStorage.Get<ProcessActionsReference>( connection, processGuid );
				ProcessActionReferenceObject[] processActions = reference.Find( actionGuids ).OfType<ProcessActionReferenceObject>().ToArray();

				// The queued action finishes every found process action in a single call on the
				// process actions reference.
				ExecuteRequestQueue.ExecuteReferenceAction( connection, ProcessActionsReference.ReferenceId, () =>
				{
					foreach ( var processAction in processActions )
					{
						processAction.FinishAction();
					}
				} );
			}

			// State active actions are appended after cancelling, so they are deleted together
			// with the exception ones.
			if ( stateActiveActions != null )
				cancelActiveActions.AddRange( stateActiveActions );

			return cancelActiveActions;
		}

		private static void DeleteExceptionActiveActions( ProcessReferenceObject process, Guid processGuid, List<ActiveActionReferenceObject> removingActiveActions )
		{
			foreach ( var aa in removingActiveActions )
			{
				ActiveActionManager.TryDelete( aa, processGuid );
			}

			// Process is null when resolving from a context without a loaded process; the link is
			// cleared only when something was deleted.
			if ( process != null && removingActiveActions.Count > 0 )
				process.ActiveActionsLink.Clear();
		}

		/// <summary>
		/// Collects the data of cancellable exception tasks. Without a process object the send mode
		/// is unknown, so mail tasks and assignments are both queried and merged.
		/// </summary>
		private static ProcessMailData[] GetExceptionDataCollection( ProcessReferenceObject process, ServerConnection connection, Guid processGuid, ReferencesStorage storage )
		{
			if ( process == null )
			{
				IEnumerable<ProcessMailData> exceptionDataByMails = connection.Mail.DOCsAccount.GetProcessTasks<ExceptionMailTask>( processGuid, false, storage )
					.Where( t => t.CanCancel )
					.Select( t => t.Data );

				IEnumerable<ProcessMailData> exceptionDataByAssignments = AssignmentManager.GetProcessTasks<ExceptionProcessAssignmentReferenceObject>( connection, processGuid, true )
					.Where( t => t.CanCancel() )
					.Select( t => t.Data );

				return exceptionDataByMails
					.Union( exceptionDataByAssignments )
					.ToArray();
			}

			// With a process, the source is chosen from its task send mode instead.
			return GetExceptionDataCollection( process );
		}

		private static ProcessMailData[] GetExceptionDataCollection( ProcessReferenceObject process )
		{
			ServerConnection connection = process.Reference.Connection;
			Guid processGuid = process.Guid;

			// Only mail tasks and assignments are supported; any other send mode throws
			// NotSupportedException.
			switch ( process.TaskSendMode )
			{
				case TaskSendMode.MailTasks:

					return connection.Mail.DOCsAccount.GetProcessTasks<ExceptionMailTask>( processGuid, true, process.Reference.Storage )
						.Where( t => t.CanCancel )
						.Select( t => t.Data )
						.ToArray();

				case TaskSendMode.Assignments:

					return AssignmentManager.GetProcessTasks<ExceptionProcessAssignmentReferenceObject>( connection, processGuid, true )
						.Where( t => t.CanCancel() )
						.Select( t => t.Data )
						.ToArray();

				default:
					throw new NotSupportedException( process.TaskSendMode.EnumToString() );
			}
		}
	}
}
