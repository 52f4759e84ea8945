/*
 * Byte parameter on the struct parameter base, returning its stored byte directly and reporting
 * TypeCode.Byte.
 */
namespace SelroLia.DOCs.Model.Parameters
{
	using System;

	using Data;

    using RPC.Client;

    using Structure;
    using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

	public class ByteParameter : StructParameter<byte>
	{
		public ByteParameter(ParameterCollection owner, ParameterInfo info)
			: base(owner, info)
		{
		}

		public override byte GetByte() => _value;

		public override TypeCode GetTypeCode() => TypeCode.Byte;
	}
}
