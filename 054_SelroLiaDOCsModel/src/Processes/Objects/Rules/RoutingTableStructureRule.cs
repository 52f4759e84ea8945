/*
 * Checks the routing table of a process being created. The table must contain at least one
 * transition, and every transition that targets a state must target a state of the Begin class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References.Procedures;
using Texts = SelroLia.DOCs.Model.Processes.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	public sealed class RoutingTableStructureRule : Rule<CreateProcessContext>
	{
		public static readonly Guid RuleGuid = new Guid( "AB0E3191-6F55-4578-A880-80B0AC00A9B7" );
		public override Guid Guid => RuleGuid;
		public override String Name => Texts.Rules_RoutingTableStructureRule_Name;
		public override String Comment => Texts.Rules_RoutingTableStructureRule_Comment;

		public override CheckRuleResult CheckRule( CreateProcessContext context )
		{
			// Only TransitionRoutingTableObject entries count; other entries in the table are
			// ignored.
			TransitionRoutingTableObject[] transitions = context.ObjectsRoutingTable.OfType<TransitionRoutingTableObject>().ToArray();
			if(transitions.Length == 0)
			{
				return CheckRuleResult.Get( new SystemFailureRuleDetail( Texts.Rules_RoutingTableStructureRule_EmptyTableFail ) );
			}
			// The list is created on the first mismatch only. If it stays null, Get receives null
			// and its IsNullOrEmpty test selects Success.
			List<FailureRuleResultDetail> items = null;
			StateObject[] beginStates = context.Procedure.ProcedureStatesReference.FindByClass<StateObject>( StateTypes.Keys.Begin ).ToArray();
			foreach(var transition in transitions)
			{
				StateObject state = transition.Value;
				// A transition with no state is skipped. For example, three transitions leading to
				// a Begin state, to a non-Begin state and to no state give one failure detail.
				if(state != null && !beginStates.Contains(state))
				{
					(items ?? (items = new List<FailureRuleResultDetail>())).Add( new SystemFailureRuleDetail( String.Format( Texts.Rules_RoutingTableStructureRule_EntryPointTypeFail_Format, state, context.Procedure.ProcedureStatesReference.Classes.Begin ) ) );
				}
			}

			return CheckRuleResult.Get(items);
		}
	}
}
