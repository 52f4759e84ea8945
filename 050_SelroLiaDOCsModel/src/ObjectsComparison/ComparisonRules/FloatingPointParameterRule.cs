/*
 * Treats two parameter values as equal when their converted double values differ by no more than a
 * small, fixed absolute tolerance.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
	using System;

	[Serializable]
	public class FloatingPointParameterRule : ParameterRule
	{
		private const double _precision = 1E-13;
		private const double _precisionAccuracy = 1E-15;

		internal FloatingPointParameterRule()
		{
		}

		protected override bool EqualsCore(ObjectValue left, ObjectValue right)
		{
			var currentToDouble = left.ToDouble(null);
			var comparisonToDouble = right.ToDouble(null);
			
			var delta = Math.Abs(currentToDouble - comparisonToDouble);
			// The combined tolerance is 1.01E-13, so 0.1 + 0.2 compared with 0.3 counts as equal.
			return delta <= (_precision + _precisionAccuracy);
		}
	}
}
