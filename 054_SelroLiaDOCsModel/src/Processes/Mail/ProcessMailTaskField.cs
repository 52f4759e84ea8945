/*
 * A mail task search field that keeps the same reduced operator set as ProcedureMailTaskField.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Mail
{
    public class ProcessMailTaskField : MailTaskField
    {
        internal ProcessMailTaskField(string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate)
            : base(name, title, type, nullable, getValueDelegate)
        {
        }

        public override List<ComparisonOperator> GetComparisonOperators()
        {
            // Starts from the base operators and strips both mask matches and all four ordering
            // comparisons. A filter term on this field can therefore use only what is left, and a
            // removal has no effect when the base list lacks that operator.
            var allowedOperators = base.GetComparisonOperators();

            allowedOperators.Remove(ComparisonOperator.MatchMask);
            allowedOperators.Remove(ComparisonOperator.NotMatchMask);
            allowedOperators.Remove(ComparisonOperator.LessThan);
            allowedOperators.Remove(ComparisonOperator.LessThanOrEqual);
            allowedOperators.Remove(ComparisonOperator.GreaterThan);
            allowedOperators.Remove(ComparisonOperator.GreaterThanOrEqual);

            return allowedOperators;
        }
    }
}
