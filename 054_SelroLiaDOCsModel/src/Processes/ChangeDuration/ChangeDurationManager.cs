/*
 * Finds the scheduled server tasks that carry a wait time for a process, or for one of its active
 * actions, and replaces that time with a new one. Static factories build a concrete manager from a
 * process, mail task, assignment, process action or active action, in sync and async forms. Change
 * and ChangeAsync then check administrator rights, let the subclass validate the procedure, filter
 * the connection's server tasks through FindAction, read the earliest wait time as the current
 * value, and hand the matched tasks to Update when the new value differs. Subclasses supply the
 * data type, the task filter and the update; the procedure branch deletes the matched tasks and
 * registers the new duration through EventsManager.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.ChangeDuration
{
	/// <summary>
	/// Base for all duration changers; a manager is bound at construction to one process and,
	/// except for the procedure-level kind, to one active action, and both stay fixed for its
	/// lifetime.
	/// </summary>
	public abstract class ChangeDurationManager
	{
		#region Public Static Methods

		/// <summary>
		/// The only factory that leaves ActiveAction null, so Change later uses Guid.Empty for both
		/// the state and the active action guid and checks administrator rights against the process
		/// itself.
		/// </summary>
		public static ChangeDurationManager CreateProcedureGlobal( ProcessReferenceObject process )
		{
			if( process is null )
				throw new ArgumentNullException( nameof( process ) );

			return new ChangeProcedureGlobalDurationManager( process );
		}

		public static ChangeDurationManager CreateUserState( ProcessMailTask mailTask )
		{
			if( mailTask is null )
				throw new ArgumentNullException( nameof( mailTask ) );

			// The sync factories pass only the active action; the one-argument constructor then
			// takes the process from its StorageProcess.
			return new ChangeStatePlanDurationManager( mailTask.Data.ActiveAction );
		}

		public static async ValueTask<ChangeDurationManager> CreateUserStateAsync( ProcessMailTask mailTask, CancellationToken token = default )
		{
			if( mailTask is null )
				throw new ArgumentNullException( nameof( mailTask ) );

			// The async factories load the active action first and then its storage process, and
			// pass both to the two-argument constructor.
			var activeAction = await mailTask.Data.GetActiveActionAsync( token ).ConfigureAwait( false );

			return new ChangeStatePlanDurationManager( await activeAction.GetStorageProcessAsync( token ).ConfigureAwait( false ), activeAction );
		}

		public static ChangeDurationManager CreateUserState( ProcessAssignmentReferenceObject assignment )
		{
			if( assignment is null )
				throw new ArgumentNullException( nameof( assignment ) );

			return new ChangeStatePlanDurationManager( assignment.Data.ActiveAction );
		}

		public static async ValueTask<ChangeDurationManager> CreateUserStateAsync( ProcessAssignmentReferenceObject assignment, CancellationToken token = default )
		{
			if( assignment is null )
				throw new ArgumentNullException( nameof( assignment ) );

			var activeAction = await assignment.Data.GetActiveActionAsync( token ).ConfigureAwait( false );

			return new ChangeStatePlanDurationManager( await activeAction.GetStorageProcessAsync( token ).ConfigureAwait( false ), activeAction );
		}

		public static ChangeDurationManager CreateUserState( ProcessActionReferenceObject processAction )
		{
			if( processAction is null )
				throw new ArgumentNullException( nameof( processAction ) );

			// Looks up the active action inside the action's storage process by the process
			// action's Guid.
			return new ChangeStatePlanDurationManager( processAction.StorageProcess.GetActiveAction( processAction.Guid ) );
		}

		public static async ValueTask<ChangeDurationManager> CreateUserStateAsync( ProcessActionReferenceObject processAction, CancellationToken token = default )
		{
			if( processAction is null )
				throw new ArgumentNullException( nameof( processAction ) );

			// Both lookups are awaited in turn, because the active action is resolved through the
			// loaded process.
			var process = await processAction.GetStorageProcessAsync( token ).ConfigureAwait( false );

			var activeAction = await process.GetActiveActionAsync( processAction.Guid, token ).ConfigureAwait( false );

			return new ChangeStatePlanDurationManager( process, activeAction );
		}

		public static ChangeDurationManager CreateUserState( ActiveActionReferenceObject activeAction )
		{
			if( activeAction is null )
				throw new ArgumentNullException( nameof( activeAction ) );

			return new ChangeStatePlanDurationManager( activeAction );
		}

		public static async ValueTask<ChangeDurationManager> CreateUserStateAsync( ActiveActionReferenceObject activeAction, CancellationToken token = default )
		{
			if( activeAction is null )
				throw new ArgumentNullException( nameof( activeAction ) );

			return new ChangeStatePlanDurationManager( await activeAction.GetStorageProcessAsync( token ).ConfigureAwait( false ), activeAction );
		}

		public static ChangeDurationManager CreateUserStateGlobal( ProcessMailTask mailTask )
		{
			if( mailTask is null )
				throw new ArgumentNullException( nameof( mailTask ) );

			return new ChangeStateGlobalDurationManager( mailTask.Data.ActiveAction );
		}

		public static async ValueTask<ChangeDurationManager> CreateUserStateGlobalAsync( ProcessMailTask mailTask, CancellationToken token = default )
		{
			if( mailTask is null )
				throw new ArgumentNullException( nameof( mailTask ) );

			var activeAction = await mailTask.Data.GetActiveActionAsync( token ).ConfigureAwait( false );

			return new ChangeStateGlobalDurationManager( await activeAction.GetStorageProcessAsync( token ).ConfigureAwait( false ), activeAction );
		}

		public static ChangeDurationManager CreateUserStateGlobal( ProcessAssignmentReferenceObject assignment )
		{
			if( assignment is null )
				throw new ArgumentNullException( nameof( assignment ) );

			return new ChangeStateGlobalDurationManager( assignment.Data.ActiveAction );
		}

		public static async ValueTask<ChangeDurationManager> CreateUserStateGlobalAsync( ProcessAssignmentReferenceObject assignment, CancellationToken token = default )
		{
			if( assignment is null )
				throw new ArgumentNullException( nameof( assignment ) );

			var activeAction = await assignment.Data.GetActiveActionAsync( token ).ConfigureAwait( false );

			return new ChangeStateGlobalDurationManager( await activeAction.GetStorageProcessAsync( token ).ConfigureAwait( false ), activeAction );
		}

		public static ChangeDurationManager CreateUserStateGlobal( ProcessActionReferenceObject processAction )
		{
			if( processAction is null )
				throw new ArgumentNullException( nameof( processAction ) );

			return new ChangeStateGlobalDurationManager( processAction.StorageProcess.GetActiveAction( processAction.Guid ) );
		}

		public static async ValueTask<ChangeDurationManager> CreateUserStateGlobalAsync( ProcessActionReferenceObject processAction, CancellationToken token = default )
		{
			if( processAction is null )
				throw new ArgumentNullException( nameof( processAction ) );

			var process = await processAction.GetStorageProcessAsync( token ).ConfigureAwait( false );

			var activeAction = await process.GetActiveActionAsync( processAction.Guid, token ).ConfigureAwait( false );

			return new ChangeStateGlobalDurationManager( process, activeAction );
		}

		public static ChangeDurationManager CreateUserStateGlobal( ActiveActionReferenceObject activeAction )
		{
			if( activeAction is null )
				throw new ArgumentNullException( nameof( activeAction ) );

			return new ChangeStateGlobalDurationManager( activeAction );
		}

		public static async ValueTask<ChangeDurationManager> CreateUserStateGlobalAsync( ActiveActionReferenceObject activeAction, CancellationToken token = default )
		{
			if( activeAction is null )
				throw new ArgumentNullException( nameof( activeAction ) );

			return new ChangeStateGlobalDurationManager( await activeAction.GetStorageProcessAsync( token ).ConfigureAwait( false ), activeAction );
		}

		public static ChangeDurationManager CreateDelayState( ProcessActionReferenceObject processAction )
		{
			if( processAction is null )
				throw new ArgumentNullException( nameof( processAction ) );

			return new ChangeDelayDurationManager( processAction.StorageProcess.GetActiveAction( processAction.Guid ) );
		}

		public static async ValueTask<ChangeDurationManager> CreateDelayStateAsync( ProcessActionReferenceObject processAction, CancellationToken token = default )
		{
			if( processAction is null )
				throw new ArgumentNullException( nameof( processAction ) );

			var process = await processAction.GetStorageProcessAsync( token ).ConfigureAwait( false );

			var activeAction = await process.GetActiveActionAsync( processAction.Guid, token ).ConfigureAwait( false );

			return new ChangeDelayDurationManager( process, activeAction );
		}

		public static ChangeDurationManager CreateDelayState( ActiveActionReferenceObject activeAction )
		{
			if( activeAction is null )
				throw new ArgumentNullException( nameof( activeAction ) );

			return new ChangeDelayDurationManager( activeAction );
		}

		public static async ValueTask<ChangeDurationManager> CreateDelayStateAsync( ActiveActionReferenceObject activeAction, CancellationToken token = default )
		{
			if( activeAction is null )
				throw new ArgumentNullException( nameof( activeAction ) );

			return new ChangeDelayDurationManager( await activeAction.GetStorageProcessAsync( token ).ConfigureAwait( false ), activeAction );
		}

		#endregion

		/// <summary>
		/// Used only for the procedure-level manager, which has no active action.
		/// </summary>
		protected ChangeDurationManager( ProcessReferenceObject process )
		{
			Process = process ?? throw new ArgumentNullException( nameof( process ) );
		}

		protected ChangeDurationManager( ActiveActionReferenceObject activeAction )
		{
			ActiveAction = activeAction ?? throw new ArgumentNullException( nameof( activeAction ) );

			// A null storage process raises ArgumentException, not ArgumentNullException, with the
			// property name as its message.
			Process = activeAction.StorageProcess ?? throw new ArgumentException( nameof( Process ) );
		}

		/// <summary>
		/// Both values must be non-null; the process is not checked against
		/// activeAction.StorageProcess.
		/// </summary>
		protected ChangeDurationManager( ProcessReferenceObject process, ActiveActionReferenceObject activeAction )
		{
			Process = process ?? throw new ArgumentNullException( nameof( process ) );

			ActiveAction = activeAction ?? throw new ArgumentNullException( nameof( activeAction ) );
		}

		#region Public Properties

		/// <summary>
		/// Text that names the change; each concrete manager supplies its own.
		/// </summary>
		public abstract string Description { get; }

		public ProcessReferenceObject Process { get; }

		public ActiveActionReferenceObject ActiveAction { get; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Wraps a fixed value in a delegate that ignores the current one; passing the value
		/// already scheduled makes Change return false without touching any task.
		/// </summary>
		public bool Change( DateTime? newDuration ) => Change( _ => newDuration );

		/// <summary>
		/// Same wrapping for the async path, with the fixed value returned as a completed task.
		/// </summary>
		public ValueTask<bool> ChangeAsync( DateTime? newDuration, CancellationToken token = default ) => ChangeAsync( _ => Task.FromResult( newDuration ), token );

		/// <summary>
		/// Returns true only when the subclass Update reports success; every early exit returns
		/// false rather than throwing, except a null delegate.
		/// </summary>
		public bool Change( Func<DateTime?, DateTime?> changeDuration )
		{
			if( changeDuration is null )
				throw new ArgumentNullException( nameof( changeDuration ) );

			// A caller without administrator rights gets false, and no server tasks are read.
			if( false == IsAdministrator() )
				return false;

			var connection = Process.Reference.Connection;
			var processGuid = Process.Guid;

			// Without an active action both guids become Guid.Empty, and FindAction receives them
			// as they are.
			var stateGuid = ActiveAction?.StepGuid ?? Guid.Empty;
			var activeActionGuid = ActiveAction?.Guid ?? Guid.Empty;
			var dataType = GetDataType();

			var procedure = Process.StorageProcedure;

			// A process with no stored procedure, or one the subclass rejects, ends the change
			// here.
			if( procedure is null || false == Validate( procedure, stateGuid ) )
				return false;

			// Reads every server task of the connection and keeps those whose action is a
			// ProcessesTaskAction that the subclass accepts; the array is materialized so it can
			// be sorted and later passed to Update.
			var serverTasks = connection.ServerTaskManager.GetTasks().Where( t => t.Action is ProcessesTaskAction action && FindAction( action, processGuid, stateGuid, activeActionGuid, dataType ) ).ToArray();

			// The current value is the earliest WaitUntil among the matched tasks: with triggers
			// at 10:00 and 09:00 it is 09:00. A task without a ProcessesTaskTrigger sorts first as
			// default and yields null, and no matched tasks also yields null.
			var currentDuration = ( serverTasks
				.OrderBy( t => ( t.Trigger as ProcessesTaskTrigger )?.WaitUntil ?? default )
				.FirstOrDefault()
				?.Trigger as ProcessesTaskTrigger )
				?.WaitUntil;

			// The delegate receives the current value, possibly null, and may return null.
			var newDuration = changeDuration( currentDuration );

			// Equal values, including null with null when no task matched, skip the update and
			// return false.
			if( currentDuration == newDuration )
				return false;

			return Update( serverTasks, newDuration, dataType, processGuid, activeActionGuid );
		}

		/// <summary>
		/// Async counterpart of Change with the same order of steps, plus cancellation checks that
		/// return false instead of throwing.
		/// </summary>
		public async ValueTask<bool> ChangeAsync( Func<DateTime?, Task<DateTime?>> changeDuration, CancellationToken token = default )
		{
			if( changeDuration is null )
				throw new ArgumentNullException( nameof( changeDuration ) );

			if( false == IsAdministrator() )
				return false;

			var connection = Process.Reference.Connection;
			var processGuid = Process.Guid;

			var stateGuid = ActiveAction?.StepGuid ?? Guid.Empty;
			var activeActionGuid = ActiveAction?.Guid ?? Guid.Empty;
			var dataType = GetDataType();

			var procedure = Process.StorageProcedure;

			if( procedure is null || false == await ValidateAsync( procedure, stateGuid, token ).ConfigureAwait( false ) )
				return false;

			var serverTasks = ( await connection.ServerTaskManager.GetTasksAsync( token ).ConfigureAwait( false ) )
				.Where( t => t.Action is ProcessesTaskAction action && FindAction( action, processGuid, stateGuid, activeActionGuid, dataType ) )
				.ToArray();

			// Cancellation after the task query returns false before the delegate runs.
			if( token.IsCancellationRequested )
				return false;

			var currentDuration = ( serverTasks
				.OrderBy( t => ( t.Trigger as ProcessesTaskTrigger )?.WaitUntil ?? default )
				.FirstOrDefault()
				?.Trigger as ProcessesTaskTrigger )
				?.WaitUntil;

			var newDuration = await changeDuration( currentDuration ).ConfigureAwait( false );

			// A cancellation seen after the delegate runs also returns false, so no task is
			// deleted or registered.
			if( currentDuration == newDuration || token.IsCancellationRequested )
				return false;

			return await UpdateAsync( serverTasks, newDuration, dataType, processGuid, activeActionGuid, token ).ConfigureAwait( false );
		}

		/// <summary>
		/// A system connection is always treated as administrator; otherwise the cached flag of the
		/// active action, or of the process when there is none, decides.
		/// </summary>
		private bool IsAdministrator()
		{
			if( false == Process.Reference.Connection.IsSystem )
			{
				if( ActiveAction is null )
					return Process.GetIsAdministratorCachedValue();
				else
					return ActiveAction.GetIsAdministratorCachedValue();
			}

			return true;
		}

		/// <summary>
		/// Default accepts any procedure and state; a subclass overrides it to refuse a change.
		/// </summary>
		protected virtual bool Validate( ProcedureReferenceObject procedure, Guid stateGuid )
		{
			return true;
		}

		/// <summary>
		/// Async default, returned as an already completed ValueTask.
		/// </summary>
		protected virtual ValueTask<bool> ValidateAsync( ProcedureReferenceObject procedure, Guid stateGuid, CancellationToken token )
		{
			return new ValueTask<bool>( true );
		}

		#endregion Public Methods

		#region Protected Methods

		/// <summary>
		/// Type that marks which tasks belong to this manager; it is passed to both FindAction and
		/// Update.
		/// </summary>
		protected abstract Type GetDataType();

		/// <summary>
		/// Decides, per task action, whether that task holds the duration this manager changes.
		/// </summary>
		protected abstract bool FindAction( ProcessesTaskAction taskAction, Guid processGuid, Guid stateGuid, Guid activeActionGuid, Type dataType );

		/// <summary>
		/// Receives all matched tasks, possibly none, and the new duration, which may be null.
		/// </summary>
		protected abstract bool Update( ServerTask[] serverTasks, DateTime? duration, Type dataType, Guid processGuid, Guid activeActionGuid );

		protected abstract Task<bool> UpdateAsync( ServerTask[] serverTasks, DateTime? duration, Type dataType, Guid processGuid, Guid activeActionGuid, CancellationToken token );

		#endregion
	}

	/// <summary>
	/// Procedure-level managers that work on exception tasks of the whole process rather than of
	/// one active action.
	/// </summary>
	abstract class ChangeProcedureDurationManager : ChangeDurationManager
	{
		protected ChangeProcedureDurationManager( ProcessReferenceObject process )
			: base( process )
		{
		}

		protected override bool FindAction( ProcessesTaskAction taskAction, Guid processGuid, Guid stateGuid, Guid activeActionGuid, Type dataType )
		{
			// A task matches only when its exception action belongs to this process, wraps an
			// exception of exactly dataType, and carries BusinessProcessContextData; the state and
			// active action guids are ignored.
			return taskAction is ExceptionTaskAction exceptionAction
				&& exceptionAction.Data.ProcessGuid == processGuid
				&& exceptionAction.Data.Exception.ExceptionWrapper.GetExceptionType() == dataType
				&& exceptionAction.Data.SubData is BusinessProcessContextData;
		}

		protected override bool Update( ServerTask[] serverTasks, DateTime? duration, Type dataType, Guid processGuid, Guid activeActionGuid )
		{
			// The matched tasks are deleted before the new duration is registered, and the result
			// is true whether or not any task was found.
			ServerTaskManager.DeleteTasks( serverTasks );
			UpdateDuration( duration );
			return true;
		}

		protected override async Task<bool> UpdateAsync( ServerTask[] serverTasks, DateTime? duration, Type dataType, Guid processGuid, Guid activeActionGuid, CancellationToken token )
		{
			// Same order as Update; the token is passed only to the deletion.
			await ServerTaskManager.DeleteTasksAsync( serverTasks, token ).ConfigureAwait( false );
			UpdateDuration( duration );
			return true;
		}

		/// <summary>
		/// Registers the new duration once the old tasks are gone.
		/// </summary>
		protected abstract void UpdateDuration( DateTime? duration );
	}

	sealed class ChangeProcedureGlobalDurationManager : ChangeProcedureDurationManager
	{
		public ChangeProcedureGlobalDurationManager( ProcessReferenceObject process ) : base( process ) { }

		/// <summary>
		/// Description comes from the resource strings.
		/// </summary>
		public override string Description => Resources.Strings.Texts.ChangeNormativeDurationText;

		protected override Type GetDataType()
		{
			// Only exception tasks wrapping GlobalDurationException are matched for this manager.
			return typeof( GlobalDurationException );
		}

		protected override void UpdateDuration( DateTime? duration )
		{
			// The context data is built from the process and disposed once the registration
			// returns.
			using( var contextData = new BusinessProcessContextData( Process ) )
				EventsManager.Duration.RegisterGlobal( contextData, duration );
		}
	}
}
