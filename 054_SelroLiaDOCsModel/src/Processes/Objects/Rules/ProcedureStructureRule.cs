/*
 * Passes process creation only if the procedure's structure check returns nothing, after null
 * checks on the context and the procedure.
 */
using System;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	public sealed class ProcedureStructureRule : Rule<CreateProcessContext>
	{
		public static readonly Guid RuleGuid = new Guid( "1711FED5-F1F2-4F65-AE00-2C2177C53DB6" );
		public override Guid Guid => RuleGuid;
		public override String Name => Resources.Strings.Texts.Rules_ProcedureStructureRule_Name;
		public override String Comment => Resources.Strings.Texts.Rules_ProcedureStructureRule_Comment;

		/// <summary>
		/// A null from CheckStructure becomes Success. Any result it returns is passed on
		/// unchanged, so its details come from CheckStructure itself.
		/// </summary>
		public override CheckRuleResult CheckRule( CreateProcessContext context ) => context == null
			? CheckRuleResult.Get( new NullReferenceObjectResultDetail( nameof( CreateProcessContext ) ) )
			: context.Procedure == null
				? CheckRuleResult.Get( new NullReferenceObjectResultDetail( nameof( context.Procedure ) ) )
				: context.Procedure.CheckStructure() ?? CheckRuleResult.Success;
	}
}
