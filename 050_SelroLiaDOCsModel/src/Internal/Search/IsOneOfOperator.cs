/*
 * In-list test. It is true as soon as one item of the second operand equals the first operand
 * under the shared Equal operator, with per-item type conversion. A non-enumerable second operand
 * or an empty sequence gives false, and a string is enumerated by character.
 */
using System.Collections;

using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal class IsOneOfOperator : CollectionOperator
    {
        public override bool Compare( object firstOperand, object secondOperand )
        {
            if ( !(secondOperand is IEnumerable enumerable) )
                return false;

            foreach ( object item in enumerable )
            {
                if ( ComparisonOperator.Equal.Compare( firstOperand, item ) )
                    return true;
            }

            return false;
        }

        public override ComparisonOperatorType Type => ComparisonOperatorType.IsOneOf;

        internal override Data.Search.OperationType ServerOperationType => Data.Search.OperationType.IsOneOf;

        public override string ToString() => Texts.IsOneOf;
    }
}
