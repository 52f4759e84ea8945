/*
 * Inequality test that negates EqualOperator's DoCompare. It keeps the same CompareTo/Equals
 * choice and CommonOperator's conversion, and only its type, symbol and server operation differ.
 */
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal class NotEqualOperator : EqualOperator
    {
        public override ComparisonOperatorType Type => ComparisonOperatorType.NotEqual;

        public override bool DoCompare( object firstOperand, object secondOperand ) => !base.DoCompare( firstOperand, secondOperand );

        public override string ToString() => "!=";

        internal override OperationType ServerOperationType => OperationType.NotEqual;
    }
}
