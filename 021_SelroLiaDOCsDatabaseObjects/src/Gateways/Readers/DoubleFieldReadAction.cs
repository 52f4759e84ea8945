/*
 * Maps a non-nullable double field into a double column, with an optional double default used as
 * the column's FallbackValue and reapplied by RestoreDefaultSettings.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class DoubleFieldReadAction : FieldReadAction
	{
		private readonly DoubleDynamicDataColumn _column;
		private readonly double _fallbackValue;

		public DoubleFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddDoubleColumn(name);

			// Only a boxed double passes this test; a boxed float or int default is skipped and
			// _fallbackValue stays 0.
			if (defaultValue is double)
			{
				double defaultDoubleValue = (double)defaultValue;
				_fallbackValue = defaultDoubleValue;
				_column.FallbackValue = defaultDoubleValue;
			}
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			_column.SetValue(row, reader.GetDouble(_index));
			return true;
		}
	}
}
