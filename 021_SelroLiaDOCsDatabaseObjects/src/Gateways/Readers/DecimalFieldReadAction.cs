/*
 * Maps a non-nullable decimal field into a decimal column; a decimal default becomes the column's
 * FallbackValue and is reapplied by RestoreDefaultSettings.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class DecimalFieldReadAction : FieldReadAction
	{
		private readonly DecimalDynamicDataColumn _column;
		private readonly decimal _fallbackValue;

		public DecimalFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddDecimalColumn(name);

			// Only a boxed decimal passes this test; a boxed int or double default is ignored,
			// which leaves _fallbackValue at 0.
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
			_column.SetValue(row, reader.GetDecimal(_index));
			return true;
		}
	}
}
