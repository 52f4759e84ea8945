/*
 * Rule checked at workflow creation. It fails with a NoSetFailureRuleResultDetail when no role
 * maps are given but the procedure has roles in its set.
 */
using System;

using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Objects.Rules.RuleResults.Details.Internal;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Validation;
using SelroLia.DOCs.Model.Processes.Resources;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	public class SetNecessityRule : Rule<CreateWorkflowContext>
	{
		public static readonly Guid RuleGuid = new Guid("7E55874B-0CF6-4E70-B170-5576EC5DA103");

		public override Guid Guid => RuleGuid;

		public override String Name => Resources.Strings.Texts.TestSetsOfRolesText;

		public override String Comment => Resources.Strings.Texts.ProcessMustBeSpecifiedSetOfRolesText;

		public override CheckRuleResult CheckRule(CreateWorkflowContext context)
		{
			// Both conditions are needed: empty RolesMaps passes when the procedure has no roles
			// in its set.
			if (context.RolesMaps.Count == 0 && context.Procedure.HaveRolesInSet())
			{
				return CheckRuleResult.Get(new NoSetFailureRuleResultDetail());
			}

			return CheckRuleResult.Success;
		}
	}
}
