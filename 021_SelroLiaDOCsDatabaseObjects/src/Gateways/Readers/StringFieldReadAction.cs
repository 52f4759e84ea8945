/*
 * Maps a non-nullable text field into a string column, reading each value with GetString; a string
 * default becomes the column's FallbackValue and is reapplied by RestoreDefaultSettings.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class StringFieldReadAction : FieldReadAction
	{
		private readonly StringDynamicDataColumn _column;
		private readonly string _fallbackValue;

		public StringFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddStringColumn(name);

			string defaultStringValue = defaultValue as string;
			if (defaultStringValue != null)
			{
				_fallbackValue = defaultStringValue;
				_column.FallbackValue = defaultStringValue;
			}
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			// Unlike the nullable string reader, this makes no DBNull check; the value goes
			// straight to GetString.
			_column.SetValue(row, reader.GetString(_index));
			return true;
		}
	}
}
