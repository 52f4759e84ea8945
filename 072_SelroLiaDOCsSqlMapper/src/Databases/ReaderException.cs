/*
 * Exception for a failure while reading one row's field, with the original exception kept as
 * InnerException. Its message names the row index and the column. When a DynamicDataTable is
 * given, the message also includes that row's visualization; the shorter constructor passes no
 * table.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	[Serializable()]
	public class ReaderException : Exception
	{
		internal ReaderException(DynamicDataTable dataTable, Int32 rowIndex, String fieldName, Exception inner)
			: base(GetMessage(dataTable, rowIndex, fieldName), inner) { }

		internal ReaderException(Int32 rowIndex, String fieldName, Exception inner)
			: this(null, rowIndex, fieldName, inner) { }

		static string GetMessage(DynamicDataTable dataTable, Int32 rowIndex, String fieldName)
		{
			var message = $"Ошибка при чтении строки {rowIndex} в колонке {fieldName}";
			if (dataTable != null)
				message += Environment.NewLine + dataTable.GetDataRowVisualization(rowIndex);
			return message;
		}
	}
}
