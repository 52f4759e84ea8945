/*
 * Mail task field for copy-to recipients that offers only equality and set-membership operators
 * when filtering.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Mail
{
    public class CopyToMailTaskField : MailTaskField
    {
        public CopyToMailTaskField(string name, string title, Structure.ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate) : base(name, title, type, nullable, getValueDelegate)
        {
        }

        public override List<Search.ComparisonOperator> GetComparisonOperators()
        {
            // A new list is built on each call, so callers may change it freely; substring, mask
            // and null checks are not offered.
            return new List<Search.ComparisonOperator>
            {
                Search.ComparisonOperator.Equal,
                Search.ComparisonOperator.NotEqual,
                Search.ComparisonOperator.IsOneOf,
                Search.ComparisonOperator.IsNotOneOf,
            };
        }
    }
}
