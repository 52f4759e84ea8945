/*
 * Works like the plain date/time reader but reads through GetDateTimeWithTz, passing the database
 * server type given at construction, and stores the result in a DateTime column with an optional
 * DateTime fallback.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Common;
	using Database;

	internal sealed class DateTimeWithOffsetFieldReadAction : FieldReadAction
	{
		private readonly DateTimeDynamicDataColumn _column;
		private readonly DateTime _fallbackValue;
		/// <summary>
		/// Kept so that each read can hand the server type to GetDateTimeWithTz.
		/// </summary>
		private readonly DatabaseServerType _databaseServer;

		public DateTimeWithOffsetFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable, DatabaseServerType databaseServer) : base(index, name)
		{
			_column = dataTable.AddDateTimeColumn(name);
			_databaseServer = databaseServer;

			if (defaultValue is DateTime)
			{
				DateTime defaultDateTimeValue = (DateTime)defaultValue;
				_fallbackValue = defaultDateTimeValue;
				_column.FallbackValue = defaultDateTimeValue;
			}
		}

		/// <summary>
		/// Restores the constructor's fallback, or default(DateTime) if the supplied default was
		/// not a DateTime.
		/// </summary>
		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			_column.SetValue(row, reader.GetDateTimeWithTz(_index, _databaseServer));
			return true;
		}
	}
}
