/*
 * Passes process creation only if the procedure's main parameters are set, after null checks on
 * the context and the procedure.
 */
using System;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
    public sealed class ProcedureStatesParametersRule : Rule<CreateProcessContext>
	{
		public static readonly Guid RuleGuid = new Guid( "85A23231-5E68-467E-8F30-583B0CA195AB" );
		public override Guid Guid => RuleGuid;

		public override String Name => Resources.Strings.Texts.Rules_ProcedureStatesParametersRule_Name;
		public override String Comment => Resources.Strings.Texts.Rules_ProcedureStatesParametersRule_Comment;
		
		/// <summary>
		/// The first null guard that fires decides the result. After that, a null from
		/// IsMainParametersSet becomes Success, and any non-null result is returned unchanged.
		/// </summary>
		public override CheckRuleResult CheckRule( CreateProcessContext context ) => context == null
			? CheckRuleResult.Get( new NullReferenceObjectResultDetail( nameof( CreateProcessContext ) ) )
			: context.Procedure == null
				? CheckRuleResult.Get( new NullReferenceObjectResultDetail( nameof( context.Procedure ) ) )
				: context.Procedure.IsMainParametersSet() ?? CheckRuleResult.Success;
	}
}
