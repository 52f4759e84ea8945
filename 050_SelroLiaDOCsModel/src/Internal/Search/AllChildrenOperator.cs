/*
 * Defines a search comparison operator that takes no second operand. Locally it matches any
 * non-null first operand. For the server it turns a term into a search term with the AllChildren
 * operation.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using Str = SelroLia.DOCs.Resources.Strings;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

namespace SelroLia.DOCs.Model.Internal.Search
{
	class AllChildrenOperator : ComparisonOperator
	{
		public AllChildrenOperator()
			: base()
		{
		}

		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.AllChildren; }
		}

		public override bool Compare(object firstOperand, object secondOperand)
		{
			return firstOperand != null;
		}

		public override bool SupportsSecondOperand
		{
			get { return false; }
		}

		public override string ToString()
		{
			return Str::Texts.AllChildrenOperatorText;
		}

		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			SearchTerm term = source.CreateSearchTerm();
			term.Operation = OperationType.AllChildren;
			// The server term still gets a second operand object, left empty because
			// SupportsSecondOperand is false.
			term.Second = new ValueOperand();
			return term;
		}

		internal override OperationType ServerOperationType
		{
			get { return OperationType.AllChildren; }
		}
	}
}
