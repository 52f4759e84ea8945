/*
 * Passes a null new value through as null and hands only non-null values to the base conversion.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Parameters
{
	public class ExtendedStringParameter : StringParameter
	{
		public ExtendedStringParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		protected override string ConvertNewValue(string value)
		{
			if (value == null)
				return null;

			return base.ConvertNewValue(value);
		}
	}
}
