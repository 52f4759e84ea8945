/*
 * Reads an integer field and stores it, narrowed to a byte, in a byte column.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class Int32AsByteFieldReadAction : FieldReadAction
	{
		private readonly ByteDynamicDataColumn _column;

		public Int32AsByteFieldReadAction(int index, string name, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddByteColumn(name);
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			// In an unchecked context the cast keeps the low 8 bits, so 300 is stored as 44 and -1
			// as 255.
			_column.SetValue(row, (byte)reader.GetInt32(_index));
			return true;
		}
	}
}
