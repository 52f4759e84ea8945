/*
 * Rejects process creation while the procedure is locked by another user. A null context or
 * procedure is reported as a missing object instead.
 */
using System;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	public sealed class ProcedureStateRule : Rule<CreateProcessContext>
	{
		public static readonly Guid RuleGuid = new Guid( "1A782EAB-1444-47AF-B71F-F13477D798F0" );
		public override Guid Guid => RuleGuid;
		public override String Name => Resources.Strings.Texts.Rules_ProcedureStateRule_Name;
		public override String Comment => Resources.Strings.Texts.Rules_ProcedureStateRule_Comment;

		/// <summary>
		/// Produces at most one detail: the first failing check returns immediately, and Success is
		/// returned when no check applies.
		/// </summary>
		public override CheckRuleResult CheckRule( CreateProcessContext context )
		{
			// Проверка на null параметров
			if( context == null )
				return CheckRuleResult.Get( new NullReferenceObjectResultDetail( nameof( CreateProcessContext ) ) );
			var procedure = context.Procedure;
			if( procedure == null )
				return CheckRuleResult.Get( new NullReferenceObjectResultDetail( nameof( procedure ) ) );

			// Other lock states are allowed; only a lock by another user rejects creation.
			var state = procedure.LockState;
			// Процедура на согласовании - запрет
			if( state == ReferenceObjectLockState.LockedByOtherUser )
				return CheckRuleResult.Get( new ReferenceObjectStateResultDetail( procedure ) );

			return CheckRuleResult.Success;
		}
	}
}
