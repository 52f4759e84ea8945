/*
 * Maps a nullable decimal field into a nullable decimal column, writing null for DBNull and the
 * reader's decimal otherwise; a boxed decimal default becomes the column's FallbackValue.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class NullableDecimalFieldReadAction : FieldReadAction
	{
		private readonly NullableDecimalDynamicDataColumn _column;
		private readonly decimal _fallbackValue;

		public NullableDecimalFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddNullableDecimalColumn(name);

			// A boxed int or double default fails this test, so _fallbackValue stays 0 and no
			// FallbackValue is set.
			if (defaultValue is decimal)
			{
				decimal defaultDecimalValue = (decimal)defaultValue;
				_fallbackValue = defaultDecimalValue;
				_column.FallbackValue = defaultDecimalValue;
			}
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			if (reader.IsDBNull(_index))
			{
				_column.SetValue(row, null);
			}
			else
			{
				_column.SetValue(row, reader.GetDecimal(_index));
			}

			return true;
		}
	}
}
