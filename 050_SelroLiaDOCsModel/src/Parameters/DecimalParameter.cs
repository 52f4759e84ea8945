/*
 * Holds a decimal parameter value, returned by GetDecimal and reported as TypeCode.Decimal, with
 * string input converted by the floating-point base.
 */
using System;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Parameters
{
	public class DecimalParameter : FloatPointParameter<decimal>
	{
		public DecimalParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		public override decimal GetDecimal()
		{
			return _value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Decimal;
		}
	}
}
