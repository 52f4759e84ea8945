/*
 * A mail task search field that narrows the comparison operators inherited from MailTaskField.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Mail
{
    public class ProcedureMailTaskField : MailTaskField
    {
        internal ProcedureMailTaskField(string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate)
            : base(name, title, type, nullable, getValueDelegate)
        {
        }

        public override List<ComparisonOperator> GetComparisonOperators()
        {
            // Takes the base list and removes the mask and ordering operators, so only the
            // remaining ones can be chosen for this field. Removing an operator the base did not
            // offer is harmless, since List.Remove just returns false.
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
