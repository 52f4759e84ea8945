/*
 * Holds a 16-bit integer parameter value, returned by GetInt16 and reported as TypeCode.Int16,
 * using the base struct conversion unchanged.
 */
using System;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Parameters
{
	public class Int16Parameter : StructParameter<Int16>
	{
		public Int16Parameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		public override Int16 GetInt16()
		{
			return _value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int16;
		}
	}
}
