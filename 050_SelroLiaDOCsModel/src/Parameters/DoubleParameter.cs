/*
 * Holds a double parameter value that may never be NaN or infinite. Both conversion paths throw
 * InvalidOperationException naming the parameter when given such a value.
 */
using System;

using SelroLia.DOCs.Model.Structure;

using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Parameters
{
	public class DoubleParameter : FloatPointParameter<double>
	{
		public DoubleParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		public override double GetDouble()
		{
			return _value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Double;
		}

		/// <summary>
		/// The base class first swaps the decimal separator and converts the value, and only then
		/// is NaN or infinity rejected.
		/// </summary>
		protected override double ConvertNewValue(object value)
		{
			double newValue = base.ConvertNewValue(value);

			if (double.IsNaN(newValue) || double.IsInfinity(newValue))
				throw new InvalidOperationException(string.Format(Strings.Messages.SetNaNParameterValueError, ParameterInfo.Name));

			return newValue;
		}

		/// <summary>
		/// Typed input skips string handling and is checked directly.
		/// </summary>
		protected override double ConvertNewValue(double value)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
				throw new InvalidOperationException(string.Format(Strings.Messages.SetNaNParameterValueError, ParameterInfo.Name));

			return value;
		}
	}
}
