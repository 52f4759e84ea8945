/*
 * Rule that checks the names of all procedure variables. Each name that starts or ends with a
 * space, or contains a double quote or backslash, yields one failure detail. A null context or
 * null procedure produces a NullReferenceObjectResultDetail failure instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.Processes.Service;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	public class VariableSettingsRule : Rule<CreateProcessContext>
	{

		public static readonly Guid RuleGuid = new Guid("EFF45C49-9E82-4D47-BDFF-0C76CB39C228");

        /// <summary>
        /// Characters rejected anywhere in a variable name.
        /// </summary>
        private static readonly char[] _forbiddenSymbols = { '"', '\\' };

		public override Guid Guid => RuleGuid;

        public override String Name => Resources.Strings.Texts.Rules_VariableSettingsRule_Name;

        public override String Comment => Resources.Strings.Texts.Rules_VariableSettingsRule_Comment;

        public override CheckRuleResult CheckRule(CreateProcessContext context)
        {
            if(context == null)
            {
                return CheckRuleResult.Get(new NullReferenceObjectResultDetail("CreateProcessContext"));
            }

            if(context.Procedure == null)
            {
                return CheckRuleResult.Get(new NullReferenceObjectResultDetail("Procedure"));
            }

			// The list is created only on the first bad name, so null reaches CheckRuleResult.Get
			// when every name is valid.
			List<FailureRuleResultDetail> failDetails = null;
			foreach(var variable in context.Procedure.Variables)
			{
				if(!VerifyVariableName(variable.Name))
				{
					(failDetails ?? (failDetails = new List<FailureRuleResultDetail>())).Add(new FailureRuleResultDetail
						(String.Format(Resources.Strings.Texts.VariableNameError, variable.Name),
						String.Format(Resources.Strings.Texts.VariableNameDescriptionError, variable.Name)));
				}
			}
			return CheckRuleResult.Get(failDetails);
        }

		public static Boolean VerifyVariableName(String variableName)
		{
			// A null name makes "?." yield null, and "null == false" is false. The method returns
			// false without reaching the calls that would dereference null. Examples: " x" and
			// "a\\b" fail, "ab" passes. Only the plain space is checked at the ends, so a leading
			// tab passes.
			return variableName?.StartsWith(" ") == false &&
			       variableName.EndsWith(" ") == false &&
			       !variableName.Any(c => _forbiddenSymbols.Contains(c));
		}
	}
}
