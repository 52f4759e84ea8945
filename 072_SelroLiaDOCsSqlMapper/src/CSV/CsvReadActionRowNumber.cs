/*
 * Fills an int column with one-based file row numbers: SetValue stores fileRow + 1 at the given
 * row, so zero-based file row 0 is stored as 1.
 */
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.SqlMapper.CSV
{
	internal sealed class CsvReadActionRowNumber
	{
		private readonly Int32DynamicDataColumn _dataColumn;

		public CsvReadActionRowNumber (string fieldName, int capacity)
		{
			_dataColumn = new Int32DynamicDataColumn (fieldName, capacity);
		}

		public DynamicDataColumn DataColumn => _dataColumn;

		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		public void SetValue (int row, int fileRow) => _dataColumn.SetValue (ref row, fileRow + 1);
	}
}
