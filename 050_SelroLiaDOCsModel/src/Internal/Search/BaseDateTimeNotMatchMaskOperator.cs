/*
 * Inverts the date and time mask-match operator. The mask mode passed to the constructor goes
 * straight to the base class, and the operator type, server operation and display text switch to
 * their not-match forms.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal abstract class BaseDateTimeNotMatchMaskOperator : BaseDateTimeMaskMatchOperator
	{
		public BaseDateTimeNotMatchMaskOperator(DateTimeMaskMode mode) : base(mode)
		{
		}

		public override Model.Search.ComparisonOperatorType Type => Model.Search.ComparisonOperatorType.NotMatchMask;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			// Negates the inherited result, so any operand pair for which the base returns false
			// yields true here.
			return !base.Compare(firstOperand, secondOperand);
		}

		internal override OperationType ServerOperationType => OperationType.NotMatchMask;

		public override string ToString()
		{
			return Texts.DoesNotCorrespondToMaskOperatorText;
		}
	}
}
