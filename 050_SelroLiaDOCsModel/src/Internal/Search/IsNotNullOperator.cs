/*
 * Tests that a value is present. Locally, any non-null first operand passes. The operator takes no
 * second operand, and its server term pairs the IsNot operation with a ValueOperand created
 * without a value. The operation text comes from the resource string ContainsDataOperationText.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using static SelroLia.DOCs.Resources.Strings.Texts;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal class IsNotNullOperator : ComparisonOperator
    {
        public override ComparisonOperatorType Type => ComparisonOperatorType.IsNotNull;

        /// <summary>
        /// The second operand is ignored because SupportsSecondOperand is false.
        /// </summary>
        public override bool Compare( object firstOperand, object secondOperand ) => firstOperand != null;

        public override bool SupportsSecondOperand => false;

        public override string ToString() => ContainsDataOperationText;

        internal override Data.Search.OperationType ServerOperationType => Data.Search.OperationType.IsNot;

        internal override TermGroupItem GetServerItem( Term source, MacroContext formulaContext )
        {
            SearchTerm searchTerm = source.CreateSearchTerm();

            searchTerm.Operation = ServerOperationType;

            searchTerm.Second = new ValueOperand();

            return searchTerm;
        }
    }
}
