/*
 * Adds a column whose fallback value holds a constant for every row; it reads nothing from the
 * reader, hence index -1, and always succeeds.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal class ReadFixedValueAction<T> : ReadAction
	{
		public ReadFixedValueAction(T value, DynamicDataTable dataTable, String columnName) : base(-1)
		{
			// Throws when the column created for T has no fallback value support.
			_column = dataTable.AddColumn<T>(columnName) as DynamicDataColumnWithFallbackValue<T> ?? throw new ArgumentException(nameof(columnName));
			_column.FallbackValue = value;
		}

		protected override Boolean InternalRead(System.Data.Common.DbDataReader reader, Int32 row)
		{
			return true;
		}

		private readonly DynamicDataColumnWithFallbackValue<T> _column;
	}
}
