/*
 * Adjusts string input for floating-point parameters to the current culture before the shared
 * struct conversion runs.
 */
using System;
using System.Globalization;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Parameters
{
	public abstract class FloatPointParameter<T> : StructParameter<T> where T : struct
	{
		protected FloatPointParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		protected override T ConvertNewValue(object value)
		{
			string stringValue = value as string;
			if (stringValue != null)
			{
				if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == "," && !string.IsNullOrEmpty(stringValue))
				{
					// Only the last dot is swapped, so under a comma culture "1.5" becomes "1,5"
					// and "1.000.5" becomes "1.000,5".
					int index = stringValue.LastIndexOf('.');
					if (index >= 0)
						value = stringValue.Remove(index, 1).Insert(index, ",");
				}
			}
			return base.ConvertNewValue(value);
		}
	}
}
