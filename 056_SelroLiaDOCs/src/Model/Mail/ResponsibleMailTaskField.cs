/*
 * Mail task field for the responsible user that offers equality, set-membership and current-user
 * operators.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Mail
{
    public class ResponsibleMailTaskField : MailTaskField
    {
        public ResponsibleMailTaskField(string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate) : base(name, title, type, nullable, getValueDelegate)
        {
        }

        public override List<ComparisonOperator> GetComparisonOperators()
        {
            // The current-user operators let a filter match against whoever is running it;
            // substring, mask and null checks are not offered.
            return new List<ComparisonOperator>
            {
                ComparisonOperator.Equal,
                ComparisonOperator.NotEqual,
                ComparisonOperator.IsOneOf,
                ComparisonOperator.IsNotOneOf,
                ComparisonOperator.IsCurrentUser,
                ComparisonOperator.IsNotCurrentUser,
            };
        }
    }
}
