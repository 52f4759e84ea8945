/*
 * Returns one fixed moment, given once, as both local and UTC time on every call.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders
{
	/// <exclude />
	public class CustomValueDateTimeProvider : IDateTimeProvider
	{
		private readonly DateTime _dateTimeNowLocal;
		private readonly DateTime _dateTimeNowUtc;


		public CustomValueDateTimeProvider(DateTime dateTimeNow)
		{
			// Utc input is kept and converted to local; any other Kind is taken as local and
			// converted to UTC, so 12:00 Utc in a UTC+3 zone gives 15:00 local.
			if (dateTimeNow.Kind == DateTimeKind.Utc)
			{
				_dateTimeNowLocal = dateTimeNow.ToLocalTime();
				_dateTimeNowUtc = dateTimeNow;
				return;
			}

			_dateTimeNowLocal = dateTimeNow;
			_dateTimeNowUtc = dateTimeNow.ToUniversalTime();
		}

		public DateTime GetDateTimeNow()
		{
			return _dateTimeNowLocal;
		}

		public DateTime GetDateTimeUtcNow()
		{
			return _dateTimeNowUtc;
		}
	}
}
