/*
 * Reads a nullable integer field into a byte column, putting the constructor's byte default in
 * place of DBNull and narrowing other values to a byte.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class SafeNullableInt32AsByteFieldReadAction : FieldReadAction
	{
		private readonly ByteDynamicDataColumn _column;
		private readonly byte _fallbackValue;

		public SafeNullableInt32AsByteFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddByteColumn(name);

			// Only a boxed byte counts; a boxed int default is ignored, so DBNull rows get 0.
			if (defaultValue is byte)
			{
				byte defaultByteValue = (byte)defaultValue;
				_fallbackValue = defaultByteValue;
				_column.FallbackValue = defaultByteValue;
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
				_column.SetValue(row, _fallbackValue);
			}
			else
			{
				// In an unchecked context the cast keeps the low 8 bits, so 260 becomes 4.
				_column.SetValue(row, (byte)reader.GetInt32(_index));
			}

			return true;
		}
	}
}
