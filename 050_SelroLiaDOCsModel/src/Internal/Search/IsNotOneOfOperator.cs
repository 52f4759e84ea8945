/*
 * Not-in-list test. It is true when the second operand is a sequence and none of its items equals
 * the first operand under the shared Equal operator, which converts types per item. A
 * non-enumerable second operand gives false, and an empty sequence gives true. A string counts as
 * a sequence of its characters.
 */
using System.Collections;

using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal class IsNotOneOfOperator : CollectionOperator
    {
        public override bool Compare( object firstOperand, object secondOperand )
        {
            if ( !( secondOperand is IEnumerable enumerable ) )
                return false;

            foreach ( object item in enumerable )
            {
                if ( ComparisonOperator.Equal.Compare( firstOperand, item ) )
                    return false;
            }

            return true;
        }

        public override ComparisonOperatorType Type => ComparisonOperatorType.IsNotOneOf;

        internal override Data.Search.OperationType ServerOperationType => Data.Search.OperationType.IsNotOneOf;

        public override string ToString() => Texts.IsNotOneOf;
    }
}
