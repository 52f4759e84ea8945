/*
 * Tests for a missing value. Locally, only a null first operand passes and the second operand is
 * ignored. The server term pairs the Is operation with a ValueOperand created without a value. The
 * operation text comes from NotContainsDataOperationText.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using static SelroLia.DOCs.Resources.Strings.Texts;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal class IsNullOperator : ComparisonOperator
    {
        public override ComparisonOperatorType Type => ComparisonOperatorType.IsNull;

        public override bool Compare( object firstOperand, object secondOperand ) => firstOperand == null;

        public override bool SupportsSecondOperand => false;

        public override string ToString() => NotContainsDataOperationText;

        internal override Data.Search.OperationType ServerOperationType => Data.Search.OperationType.Is;

        internal override TermGroupItem GetServerItem( Term source, MacroContext formulaContext )
        {
            SearchTerm searchTerm = source.CreateSearchTerm();

            searchTerm.Operation = ServerOperationType;

            searchTerm.Second = new ValueOperand();

            return searchTerm;
        }
    }
}
