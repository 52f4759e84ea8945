/*
 * Maps a nullable double field into a nullable double column, writing null for DBNull and the
 * reader's double otherwise; a boxed double default becomes the column's FallbackValue.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class NullableDoubleFieldReadAction : FieldReadAction
	{
		private readonly NullableDoubleDynamicDataColumn _column;
		private readonly double _fallbackValue;

		public NullableDoubleFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddNullableDoubleColumn(name);

			if (defaultValue is double)
			{
				double defaultDoubleValue = (double)defaultValue;
				_fallbackValue = defaultDoubleValue;
				_column.FallbackValue = defaultDoubleValue;
			}
		}

		/// <summary>
		/// Reapplies the captured default, which is 0 rather than null when the constructor got no
		/// double.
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
				_column.SetValue(row, reader.GetDouble(_index));
			}

			return true;
		}
	}
}
