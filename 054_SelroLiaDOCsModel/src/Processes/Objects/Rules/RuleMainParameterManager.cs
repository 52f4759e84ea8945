/*
 * Shared helpers that rules use to add failure details to a list owned by the caller. They cover
 * lock-state checks for documents and macros, checks that executor groups resolve to connected
 * users, and merging another rule's result. Callers pass the same checkedData dictionary across
 * calls, so each group's membership is computed only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	internal static class RuleMainParameterManager
	{
		public static void CheckDocuments( List<FailureRuleResultDetail> fails, IEnumerable<ReferenceObject> documents )
		{
			foreach(var doc in documents)
			{
				CheckLockState( doc, fails );
			}
		}

		/// <summary>
		/// Nothing is checked when roles are used. User and WorkflowRole entries are skipped, and
		/// the loop stops at the first empty group, so one call adds at most one NoUsersInGroup
		/// detail.
		/// </summary>
		public static void CheckUsersInGroup( List<FailureRuleResultDetail> fails, ReferenceObject owner, Boolean usingRoles, IEnumerable<UserReferenceObject> executors, Dictionary<Guid, Boolean> checkedData )
		{
			if(usingRoles)
				return;

			foreach( UserReferenceObject executor in executors )
			{
				if( executor is User || executor is WorkflowRole )
					continue;
				if(!checkedData.TryGetValue(executor.Guid, out var isEmpty))
				{
					// A group counts as empty when GetAllInternalUsers(false) yields no user whose
					// class is not a disconnected user. The answer is cached under the group's
					// Guid.
					isEmpty = !executor.GetAllInternalUsers( false ).Where( u => !u.Class.IsDisconnectedUser ).Any();
					checkedData.Add( executor.Guid, isEmpty );
				}
				if(isEmpty)
				{
					fails.Add( new FailureRuleResultDetail( GetCheckUsersInGroupErrorName( owner ), Texts.NoUsersInGroup, DetailTypes.ToManyRelation ) );
					break;
				}
			}
		}
		private static String GetCheckUsersInGroupErrorName( ReferenceObject owner )
		{
			ProcedureReferenceObject procedureOwner = owner as ProcedureReferenceObject;
			if( procedureOwner != null )
				return String.Format( Texts.ProcedureFailureRuleResultDetailNameFormat, procedureOwner );
			StateObject stateOwner = owner as StateObject;
			if(stateOwner != null)
				return String.Format( Texts.StateFailureRuleDetailNameFormat, stateOwner, stateOwner.OwnerProcedure );
			// Owners other than a procedure or a state throw, which also aborts the caller's
			// checks.
			throw new NotSupportedException();
		}

		public static void CheckEmptyUsersInGroup<T>( List<FailureRuleResultDetail> fails, T owner, Boolean usingRoles, Guid executorsGuid, Dictionary<Guid, Boolean> checkedData ) where T : StateObject, ISupportVariableParameters
		{
			// If the owner's parameter group has no executors relation, there is nothing to check.
			ParameterGroup executorsRelation = owner.Reference.ParameterGroup.FindRelation( executorsGuid );
			if(executorsRelation == null)
				return;
			var executors = owner.GetStorageLinkedObjects<UserReferenceObject>( executorsGuid );
			// An empty relation is reported only when no connected user is linked and
			// GetParameterValue returns null. In that case the group-membership check is skipped.
			if(!executors.Where(u=>!u.Class.IsDisconnectedUser).Any() && owner.GetParameterValue( owner, executorsGuid ) == null)
			{
				fails.Add( new EmptyToManyRelationResultDetail( owner, executorsRelation ) );
				return;
			}
			CheckUsersInGroup( fails, owner, usingRoles, executors, checkedData );
		}

		public static void Append( CheckRuleResult result, List<FailureRuleResultDetail> fails )
		{
			if(result == null)
				return;
			if(result.IsSuccess)
				return;
			// A failed result is cast to FailureRuleResult and its details are copied in. Null and
			// successful results add nothing.
			fails.AddRange( ( (FailureRuleResult)result ).Details );
		}
		public static void Check( Macro macro, List<FailureRuleResultDetail> fails )
		{
			CheckLockState( macro, fails );
			// Lock state is checked before validation, so a locked macro that also fails
			// validation gives two details.
			if(macro.Validate().HasErrors)
				fails.Add( new MacroValidatingErrorResultDetail( macro ) );
		}

		public static void CheckLockState( ReferenceObject ro, List<FailureRuleResultDetail> fails )
		{
			var state = ro.LockState;
			// Only a lock by another user adds a detail; other lock states pass.
			if( state == ReferenceObjectLockState.LockedByOtherUser )
			{
				fails.Add( new ReferenceObjectResultDetail( ro, Texts.NormatieDocumentLockStateFailText ) );
			}
		}
	}
}
