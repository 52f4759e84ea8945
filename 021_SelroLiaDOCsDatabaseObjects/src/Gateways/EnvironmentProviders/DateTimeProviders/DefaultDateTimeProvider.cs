/*
 * Reads the system clock anew on each call, local or UTC, so successive calls differ.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders
{
	/// <exclude />
	public class DefaultDateTimeProvider : IDateTimeProvider
	{
		/// <exclude />
		public DateTime GetDateTimeNow()
		{
			return DateTime.Now;
		}

		/// <exclude />
		public DateTime GetDateTimeUtcNow()
		{
			return DateTime.UtcNow;
		}
	}
}
