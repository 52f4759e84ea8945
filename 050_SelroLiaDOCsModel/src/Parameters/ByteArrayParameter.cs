/*
 * Byte-array parameter that hands out copies of its array, skips assignments whose bytes match the
 * current value, and treats missing update data as a switch to null.
 */
namespace SelroLia.DOCs.Model.Parameters
{
	using System;

	using SelroLia.DOCs.Common.Helpers;

	using Data;

	using Structure;
	using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

	public class ByteArrayParameter : Parameter<byte[]>
	{
		public ByteArrayParameter(ParameterCollection owner, ParameterInfo info)
			: base(owner, info)
		{
		}

		public override byte[] GetByteArray()
		{
			if (_value == null)
				return null;

			// A copy is returned so a caller writing into the array cannot change the stored
			// value.
			var value = new byte[_value.Length];
			_value.CopyTo(value, 0);
			return value;
		} // GetByteArray

		protected override void SetValue(object value)
		{
			// Contents are compared, not references, so assigning equal bytes in a new array
			// leaves the parameter untouched.
			if (value is byte[] bytes && Equals(_value, bytes))
				return;

			base.SetValue(value);
		} // SetValue

		protected internal override void UpdateValue(DynamicData data)
		{
			if (data != null)
			{
				base.UpdateValue(data);
				return;
			}

			// With no data, the value becomes null once; an already-null value is left as is.
			if (!_isNull)
			{
				_value = null;
				_isNull = true;
			}
		} // UpdateValue

		public override TypeCode GetTypeCode()
		{
			if (_value != null)
				return TypeCode.Object;

			return TypeCode.Empty;
		} // GetTypeCode

		public static bool Equals(byte[] array1, byte[] array2) => StreamHelper.EqualBytesLongUnrolled(array1, array2);
	}
}
