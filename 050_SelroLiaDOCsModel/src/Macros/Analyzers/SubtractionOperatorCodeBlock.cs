/*
 * Binary minus operator block; DynamicType's minus operator does the subtraction on the two
 * evaluated sides.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal sealed class SubtractionOperatorCodeBlock : ImmediatelyOperatorCodeBlock
	{
		public override string Operator => "-";

		protected override object Calculate(DynamicType left, DynamicType right)
		{
			return (left - right);
		}

	}
}
