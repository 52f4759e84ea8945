/*
 * Greater-than test: true only when the first operand is IComparable and CompareTo is positive. A
 * null or non-comparable first operand gives a null lifted result, which compares as false.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal class GreaterThanOperator : CommonOperator
    {
        public override ComparisonOperatorType Type => ComparisonOperatorType.GreaterThan;

        public override bool DoCompare( object firstOperand, object secondOperand ) => ( firstOperand as IComparable )?.CompareTo( secondOperand ) > 0;

        public override string ToString() => ">";

        internal override OperationType ServerOperationType => OperationType.GreaterThan;
    }
}
