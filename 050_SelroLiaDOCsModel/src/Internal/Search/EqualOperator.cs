/*
 * Equality test. An IComparable first operand decides through CompareTo returning 0. Any other
 * first operand, including null, falls back to object.Equals. For built-in types, CompareTo throws
 * when CommonOperator could not bring the second operand to the same type.
 */
using System;

using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal class EqualOperator : CommonOperator
    {
        public override ComparisonOperatorType Type => ComparisonOperatorType.Equal;

        public override bool DoCompare( object firstOperand, object secondOperand )
        {
            switch ( firstOperand )
            {
                case IComparable comparable:
                    return comparable.CompareTo( secondOperand ) == 0;

                default:
                    return object.Equals( firstOperand, secondOperand );
            }
        }

        public override string ToString() => "=";

        internal override Data.Search.OperationType ServerOperationType => Data.Search.OperationType.Equal;
    }
}
