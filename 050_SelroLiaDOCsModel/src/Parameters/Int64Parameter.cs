/*
 * Holds a 64-bit integer parameter value, returned by GetInt64 and reported as TypeCode.Int64,
 * using the base struct conversion unchanged.
 */
using System;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Parameters
{
	public class Int64Parameter : StructParameter<Int64>
	{
		public Int64Parameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		public override Int64 GetInt64()
		{
			return _value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int64;
		}
	}
}
