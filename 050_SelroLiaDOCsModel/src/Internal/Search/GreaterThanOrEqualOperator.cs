/*
 * Greater-or-equal test via CompareTo >= 0. A null or non-comparable first operand gives false,
 * even when the second operand is also null.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal class GreaterThanOrEqualOperator : CommonOperator
    {
        public override ComparisonOperatorType Type => ComparisonOperatorType.GreaterThanOrEqual;

        public override bool DoCompare( object firstOperand, object secondOperand ) => ( firstOperand as IComparable )?.CompareTo( secondOperand ) >= 0;

        public override string ToString() => ">=";

        internal override OperationType ServerOperationType => OperationType.GreaterThanOrEqual;
    }
}
