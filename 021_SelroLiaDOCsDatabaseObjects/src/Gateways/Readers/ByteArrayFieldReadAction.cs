/*
 * Adds a byte-array column named after the field and, for each row, stores the reader's value as
 * byte[]; DBNull or any value that is not a byte[] becomes null through the as cast.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class ByteArrayFieldReadAction : FieldReadAction
	{
		private readonly ByteArrayDynamicDataColumn _column;

		public ByteArrayFieldReadAction(int index, string name, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddByteArrayColumn(name);
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			_column.SetValue(row, reader.GetValue(_index) as byte[]);
			return true;
		}
	}
}
