/*
 * Decides whether a summator state may be left and which other active actions of the process it
 * still waits for. Both public methods gather the process's other active actions, the summator's
 * incoming branches, its splitter guid if any, and the data of pending raise-event tasks from the
 * dispatcher. They then test each action with IsValidWay. That test either reports a direct
 * arrival on an incoming branch, or finds the procedure way from the action's position, or from
 * the position recorded in its pending task, to the summator and checks the resulting tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Authentication;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	using System.Diagnostics;
	using SelroLia.DOCs.Model.Notification.ServerTasks;
	using SelroLia.DOCs.Model.Processes.Dispatching;
	using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
	using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
	using SelroLia.DOCs.Model.References.Processes;

	internal static class SummatorHandlerHelper
	{
		/// <summary>
		/// <para>
		/// Можно ли выполнить выход из итератора?
		/// </para>
		/// </summary>
		public static bool CanExit( StateContextData data, ActiveActionReferenceObject registeredActiveAction )
		{
			ActiveActionReferenceObject[] actions = GetOtherActions( data, registeredActiveAction );

			// With no other actions nothing can still arrive, so exit is allowed.
			if( actions.Length == 0 )
				return true;

			StateObject state = data.State;
			Guid splitterGuid = ( state as SummatorObject )?.Splitter?.GetGuid() ?? Guid.Empty;
			ProcedureReferenceObject procedure = state.OwnerProcedure;

			List<IProcedureWay> ways = new List<IProcedureWay>( actions.Length );

			//is valid way search
			BranchObject[] summatorInBranches = state.GetInBranches();
			ProcessActionContextData[] taskDataList = GetEventTaskDataList( data.ProcessGuid );

			foreach( ActiveActionReferenceObject action in actions )
			{
				// Uses the default ignoreSummators, so an action standing in another summator
				// state with no pending task returns true with no way and no simple way and is not
				// collected.
				if( !IsValidWay( action, procedure, state, taskDataList, summatorInBranches, splitterGuid, out IProcedureWay way, out bool hasSimpleWay ) )
					continue;

				if( hasSimpleWay || way != null )
					ways.Add( way );
			}

			// A null entry comes from a direct arrival on an incoming branch; e.g. one action on
			// such a branch gives ways = [null], Any is true, and exit is refused.
			return !ways.Any( w => w == null || w.IsValid() );
		}

		public static ICollection<ActiveActionReferenceObject> GetWaitingActions( StateContextData data, ActiveActionReferenceObject stateActiveAction, StateObject state )
		{
			ActiveActionReferenceObject[] actions = GetOtherActions( data, stateActiveAction );

			if( actions.Length == 0 )
				return Array.Empty<ActiveActionReferenceObject>();

			Guid splitterGuid = ( state as SummatorObject )?.Splitter?.GetGuid() ?? Guid.Empty;
			ProcedureReferenceObject procedure = state.OwnerProcedure;

			//is valid way search
			BranchObject[] summatorInBranches = state.GetInBranches();
			ProcessActionContextData[] taskDataList = GetEventTaskDataList( data.ProcessGuid );

			List<ActiveActionReferenceObject> waitingActions = new List<ActiveActionReferenceObject>( actions.Length );

			foreach( ActiveActionReferenceObject action in actions )
			{
				// Passes ignoreSummators false so actions in other summator states are traced too;
				// only those with a found way whose tree passed the check are returned, while
				// direct branch arrivals (way null) are not.
				if( IsValidWay( action, procedure, state, taskDataList, summatorInBranches, splitterGuid, out IProcedureWay way, out bool hasSimpleWay, false ) )
				{
					if( way != null )
						waitingActions.Add( action );
				}
			}

			return waitingActions;
		}

		private static ActiveActionReferenceObject[] GetOtherActions( StateContextData data, ActiveActionReferenceObject stateActiveAction )
		{
			ProcessReferenceObject process = GetProcess( data );

			// Skips actions at this state's step, the event's own action and the given one; with
			// no process the result is empty.
			return process?.StorageActiveActions
				.Where( aa => aa.StepGuid.Value != data.StateGuid && aa != data.ActiveAction && aa != stateActiveAction )
				.ToArray() ?? Array.Empty<ActiveActionReferenceObject>();
		}

		/// <summary>
		/// Prefers the process reached through the event's active action over the one stored in the
		/// data.
		/// </summary>
		private static ProcessReferenceObject GetProcess( StateContextData data ) =>
			data.ActiveAction?.StorageProcess ?? data.Process;

		private static ProcessActionContextData[] GetEventTaskDataList( Guid processGuid )
		{
			// Keeps only raise-event tasks, whose data records where an action stood when its
			// event was queued.
			return WorkflowDispatcher.GetProcessTasks( processGuid )
				.Select( t => t.Action )
				.OfType<RaiseEventTaskAction>()
				.Select( a => a.Data )
				.ToArray();
		}

		// in out
		private static bool IsValidWay( ActiveActionReferenceObject activeAction, ProcedureReferenceObject procedure, StateObject state,
				ProcessActionContextData[] taskDataList, BranchObject[] summatorInBranches, Guid splitterGuid, out IProcedureWay way, out bool hasSimpleWay, bool ignoreSummators = true )
		{
			way = null;
			hasSimpleWay = false;

			// A transition already on one of the summator's incoming branches arrives directly, so
			// no way search is needed.
			if( activeAction.ActiveStepType == ActiveActionReferenceObject.StepTypes.Transition )
			{
				Guid branchGuid = (Guid)activeAction.StepGuid;

				if( summatorInBranches.Any( b => b.Guid == branchGuid ) )
				{
					hasSimpleWay = true;
					return true;
				}
			}

			Guid activeActionGuid = activeAction.Guid;

			// Takes the first pending event for this action, if there is one.
			ProcessActionContextData taskData = taskDataList.Where( d => d.ActiveActionGuid == activeActionGuid ).FirstOrDefault();

			if( taskData == null )
			{
				if( ignoreSummators && activeAction.ActiveStepType == ActiveActionReferenceObject.StepTypes.State )
				{
					if( activeAction.TryGetState()?.Class.IsInherit( StateTypes.Keys.Summator ) == true )
						return true;
				}

				// Without a pending event, the way starts from the action's current step.
				way = procedure.FindWay( (Guid)activeAction.StepGuid, state );
			}
			else if( taskData is StateContextData stateContextData )
			{
				// A pending state event starts the way from that state instead of the action's
				// current step.
				way = procedure.FindWay( stateContextData.State, state );
				way = way.Skip( activeAction );
			}
			else if( taskData is TransitionContextData transitionContextData )
			{
				way = procedure.FindWay( transitionContextData.Transition, state );
				way = way.Skip( activeAction );
			}
			else
			{
				System.Diagnostics.Debug.Fail( nameof( taskData ) );
				throw new InvalidOperationException( nameof( way ) );
			}

			ProcedureTreeItem tree = way.BuildTree();

			// If the way reaches the summator's own splitter or the tree check against the
			// incoming branches fails, the way is cleared and true is returned without a simple
			// way, so neither caller records the action.
			if( ( splitterGuid != Guid.Empty && tree.Find( splitterGuid ) != null ) || !tree.Contains( summatorInBranches ) )
			{
				way = null;
				return true;
			}

			// Otherwise the tree's own validity decides.
			return tree.IsValid();
		}
	} // internal static class SummatorHandlerHelper
} // namespace SelroLia.DOCs.Model.Processes.Events.Handlers
