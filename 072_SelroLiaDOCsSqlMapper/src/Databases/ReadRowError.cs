/*
 * Records one failed field read: the row index, the field name and the exception, of which the
 * field name and exception are required. CreateException wraps them in a ReaderException built
 * without a table, so its message carries no row visualization.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public sealed class ReadRowError
	{
		public ReadRowError(Int32 rowIndex, String fieldName, Exception exception)
		{
			RowIndex = rowIndex;
			FieldName = fieldName ?? throw new ArgumentNullException(nameof(fieldName));
			Exception = exception ?? throw new ArgumentNullException(nameof(exception));
		}

		public Int32 RowIndex { get; }
		public String FieldName { get; }
		public Exception Exception { get; }

		/// <summary>
		/// Создание исключения ридера
		/// </summary>
		public ReaderException CreateException() => new ReaderException(RowIndex, FieldName, Exception);
		public override String ToString() => $"{RowIndex} {FieldName}";
	}
}
