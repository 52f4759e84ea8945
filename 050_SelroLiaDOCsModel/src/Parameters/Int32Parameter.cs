/*
 * Holds a 32-bit integer parameter value, returned by GetInt32 and reported as TypeCode.Int32,
 * using the base struct conversion unchanged.
 */
using System;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Parameters
{
	public class Int32Parameter : StructParameter<Int32>
	{
		public Int32Parameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		public override Int32 GetInt32()
		{
			return _value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int32;
		}
	}
}
