/*
 * Maps a nullable text field into a nullable string column, writing null for DBNull and the
 * reader's string otherwise; a string default becomes the column's FallbackValue.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class NullableStringFieldReadAction : FieldReadAction
	{
		private readonly NullableStringDynamicDataColumn _column;
		private readonly string _fallbackValue;

		public NullableStringFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddNullableStringColumn(name);

			// A default that is not a string, including null, is ignored, and _fallbackValue then
			// stays null.
			string defaultStringValue = defaultValue as string;
			if (defaultStringValue != null)
			{
				_fallbackValue = defaultStringValue;
				_column.FallbackValue = defaultStringValue;
			}
		}

		/// <summary>
		/// Reapplies the captured default, which may be null.
		/// </summary>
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
				_column.SetValue(row, reader.GetString(_index));
			}

			return true;
		}
	}
}
