/*
 * Maps a non-nullable date/time field into a DateTime column, giving the column the supplied
 * default as its FallbackValue when that default is a DateTime and restoring that value on
 * request.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class DateTimeFieldReadAction : FieldReadAction
	{
		private readonly DateTimeDynamicDataColumn _column;
		private readonly DateTime _fallbackValue;

		public DateTimeFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddDateTimeColumn(name);

			if (defaultValue is DateTime)
			{
				DateTime defaultDateTimeValue = (DateTime)defaultValue;
				_fallbackValue = defaultDateTimeValue;
				_column.FallbackValue = defaultDateTimeValue;
			}
		}

		/// <summary>
		/// Resets FallbackValue to the value captured at construction, which is default(DateTime)
		/// when no DateTime default was given.
		/// </summary>
		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			_column.SetValue(row, reader.GetDateTime(_index));
			return true;
		}
	}
}
