/*
 * Negated form of the date-time substring operator. It inherits text conversion, validation and
 * server-term building. It changes only the operator type, the server operation, which becomes
 * NotContainsDateTime, and the display text.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class DateTimeNotContainsSubstringOperator : DateTimeContainsSubstringOperator, ISupportSecondOperatorCustomValue
    {
        public DateTimeNotContainsSubstringOperator() { }

		public override Model.Search.ComparisonOperatorType Type => Model.Search.ComparisonOperatorType.NotContainSubstring;
		internal override OperationType ServerOperationType => OperationType.NotContainsDateTime;

        public override string ToString()
        {
            return Texts.NotContainsOperationText;
        }
    }
}
