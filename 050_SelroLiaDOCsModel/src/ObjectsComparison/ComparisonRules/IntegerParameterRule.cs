/*
 * Compares two parameter values by converting each to a 32-bit integer and testing those integers
 * for equality, instead of comparing their text.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
	[Serializable]
	public class IntegerParameterRule : ParameterRule
	{
		internal IntegerParameterRule()
		{
		}

		protected override bool EqualsCore(ObjectValue left, ObjectValue right)
		{
			var currentToInt = left.ToInt32(null);
			var comparisonToInt = right.ToInt32(null);

			return currentToInt.Equals(comparisonToInt);
		}
	}
}
