/*
 * Boolean parameter value built on the struct parameter base. A null value reads as false unless
 * the parameter is extended, and numeric text is turned into an integer before the base conversion
 * runs.
 */
namespace SelroLia.DOCs.Model.Parameters
{
	using System;

	using Common;

	using Data;

	using Macros;

    using RPC.Client;

    using Structure;
    using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

	public class BooleanParameter : StructParameter<bool>
	{
		public BooleanParameter(ParameterCollection owner, ParameterInfo info)
			: base(owner, info)
		{
		}

		protected override object GetValue()
		{
			if (IsNull && !ParameterInfo.IsExtended)
				return false;
			else
				return base.GetValue();
		} // GetValue

		public override bool IsEmpty => IsNull; // IsEmpty

		protected override bool ConvertNewValue(object value)
		{
			// Text such as "1" becomes the integer 1 here; empty or non-numeric text reaches the
			// base conversion unchanged.
			if (value is string text && !string.IsNullOrEmpty(text))
				if (int.TryParse(text, out int intValue))
					value = intValue;

			return base.ConvertNewValue(value);
		} // ConvertNewValue

		public override bool GetBoolean() => _value;

		public override TypeCode GetTypeCode() => TypeCode.Boolean;
	}
}
