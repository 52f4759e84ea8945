/*
 * Walks the main path of a process by branch order. A branch is the line branch when its Order is
 * 1, or 2 when the owning state's class is an agreement. The previous and next state lookups
 * follow that branch in or out. The list of main out branches is chosen by array position instead
 * of by Order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	using Notification.ServerTasks.Data.Internal;
	using Events.Contexts.Data;

	public static class LinearProcedureManager
	{
		public static BranchObject GetMainInBranch( StateObject state )
		{
			if( state == null )
				throw new ArgumentNullException( "state" );

			// Returns null when no incoming branch has the line order.
			return state.GetInBranches().FirstOrDefault( IsLineBranch );
		}

		public static BranchObject GetMainOutBranch( StateObject state )
		{
			if( state == null )
				throw new ArgumentNullException( "state" );

			return state.StateBranches.FirstOrDefault( IsLineBranch );
		}

		public static List<BranchObject> GetMainOutBranches( StateObject state )
		{
			if( state == null )
				throw new ArgumentNullException( "state" );

			var branches = new List<BranchObject>();
			var stateBranches = state.StateBranches;

			if( stateBranches.Length == 0 )
				return branches;

			int count = 1;
			int mainOutSkip = 0;

			// For an agreement state the main branch is the second entry of StateBranches, and the
			// first entry joins the result only when it leads to the same target state.
			if( state.Class.IsAgreement )
			{
				count = 2;
				mainOutSkip = 1;
			}

			// With an agreement state that has one branch this gives null, so the result is empty.
			var branch = stateBranches.Length >= mainOutSkip + 1 ? stateBranches[ mainOutSkip ] : null;

			if( branch == null )
				return branches;

			branches.Add( branch );

			if( count == 1 )
				return branches;

			var targetState = branch.GetTargetState();

			if( targetState == null )
				return branches;

			if( count > stateBranches.Length )
				count = stateBranches.Length;

			// Example: an agreement state with three branches gives count 2, so index 1 is added
			// first, then index 0 is checked, giving the order [1, 0].
			for( int i = 0; i < count; i++ )
			{
				if( i == mainOutSkip )
					continue;

				var stateBranch = stateBranches[ i ];

				if( stateBranch.GetTargetState() != targetState )
					continue;

				branches.Add( stateBranch );
			}

			return branches;
		}

		public static bool IsMainBranch( BranchObject branch )
		{
			if( branch == null )
				throw new ArgumentNullException( "branch" );

			// A missing Order becomes 0, which counts as main here, while IsLineBranch needs the
			// exact order.
			int branchOrder = branch.SystemFields.Order.GetValueOrDefault();

			if( branch.OwnerState.Class.IsAgreement )
				return branchOrder <= 2;

			return branchOrder <= 1;
		}

		public static bool IsLineBranch( BranchObject branch )
		{
			if( branch == null )
				throw new ArgumentNullException( "branch" );

			int branchOrder = branch.SystemFields.Order.GetValueOrDefault();

			int order = 1;

			if( branch.OwnerState.Class.IsAgreement )
				order = 2;

			return branchOrder == order;
		}

		public static StateObject GetPreviousState( StateObject state )
		{
			if( state == null )
				throw new ArgumentNullException( "state" );

			var branch = GetMainInBranch( state );

			// Null when there is no main incoming branch or its master is not a state.
			return branch?.MasterObject as StateObject;
		}

		public static StateObject GetNextState( StateObject state )
		{
			if( state == null )
				throw new ArgumentNullException( "state" );

			var branch = GetMainOutBranch( state );

			return branch?.GetTargetState();
		}


		public static bool ClearDataOnFinish( EventContextData data )
		{
			// False for null data or any other data type.
			return ( data as ProcessCompleteActionData )?.ClearDataOnFinish() == true;
		}
	}
}
