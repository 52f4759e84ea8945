/*
 * Byte-array column in which a cell counts as default only when it is null; GetByteArrayValue
 * reads a row without any fallback value.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public partial class ByteArrayDynamicDataColumn : DynamicDataColumn<byte[]>
	{
		public ByteArrayDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}

		public sealed override byte[] GetByteArrayValue(int row)
		{
			return GetValueCore(row, RowValues);
		}

		internal sealed override void CleanBottom()
		{
			// Passing null with Object.Equals matches IsDefault, because arrays compare by
			// reference here.
			CleanBottom(RowValues, SetRows, null, Object.Equals);
		}

		protected sealed override bool IsDefault(byte[] value)
		{
			return (value == null);
		}
	}
}
