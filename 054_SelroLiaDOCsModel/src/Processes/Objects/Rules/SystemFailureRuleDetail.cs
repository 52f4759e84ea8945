/*
 * Failure detail with a fixed system name and DetailTypes.System; only the text comes from the
 * caller.
 */
using System;
using SelroLia.DOCs.Model.Processes.Resources;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
    internal class SystemFailureRuleDetail : FailureRuleResultDetail
    {
        public SystemFailureRuleDetail(String text)
            : base(Resources.Strings.Texts.SystemFailureRuleDeatailName, text, DetailTypes.System)
        {
        }
    }
}
