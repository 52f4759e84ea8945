/*
 * Maps a nullable date/time field into a nullable DateTime column, reading non-null values through
 * GetDateTimeWithTz with the server type from construction and storing null for DBNull; a DateTime
 * default becomes the column's FallbackValue.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Common;
	using Database;

	internal sealed class NullableDateTimeWithOffsetFieldReadAction : FieldReadAction
	{
		private readonly NullableDateTimeDynamicDataColumn _column;
		private readonly DateTime _fallbackValue;
		/// <summary>
		/// Passed to GetDateTimeWithTz on each read.
		/// </summary>
		private readonly DatabaseServerType _databaseServer;

		public NullableDateTimeWithOffsetFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable, DatabaseServerType databaseServer) : base(index, name)
		{
			_column = dataTable.AddNullableDateTimeColumn(name);
			_databaseServer = databaseServer;

			if (defaultValue is DateTime)
			{
				DateTime defaultDateTimeValue = (DateTime)defaultValue;
				_fallbackValue = defaultDateTimeValue;
				_column.FallbackValue = defaultDateTimeValue;
			}
		}

		/// <summary>
		/// Resets to the captured default, which is default(DateTime) when none was given.
		/// </summary>
		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			// GetDateTimeWithTz is reached only for non-null values; DBNull stores null.
			if (reader.IsDBNull(_index))
			{
				_column.SetValue(row, null);
			}
			else
			{
				_column.SetValue(row, reader.GetDateTimeWithTz(_index, _databaseServer));
			}

			return true;
		}
	}
}
