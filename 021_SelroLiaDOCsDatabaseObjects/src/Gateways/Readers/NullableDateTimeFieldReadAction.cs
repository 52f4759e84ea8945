/*
 * Maps a nullable date/time field into a nullable DateTime column, storing null for DBNull and the
 * reader's DateTime otherwise; a DateTime default becomes the column's FallbackValue.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class NullableDateTimeFieldReadAction : FieldReadAction
	{
		private readonly NullableDateTimeDynamicDataColumn _column;
		private readonly DateTime _fallbackValue;

		public NullableDateTimeFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddNullableDateTimeColumn(name);

			if (defaultValue is DateTime)
			{
				DateTime defaultDateTimeValue = (DateTime)defaultValue;
				_fallbackValue = defaultDateTimeValue;
				_column.FallbackValue = defaultDateTimeValue;
			}
		}

		/// <summary>
		/// Restores the captured default, which is default(DateTime), not null, when no DateTime
		/// was supplied.
		/// </summary>
		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			// DBNull is checked first so that GetDateTime is only called on a non-null value.
			if (reader.IsDBNull(_index))
			{
				_column.SetValue(row, null);
			}
			else
			{
				_column.SetValue(row, reader.GetDateTime(_index));
			}

			return true;
		}
	}
}
