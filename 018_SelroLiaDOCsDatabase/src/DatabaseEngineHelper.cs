using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Provide helper methods for work with <see cref="DatabaseEngine"/>.
	/// </summary>
	public static class DatabaseEngineHelper
	{
		/// <summary>
		/// Determines whether the specified database engine is supported by attribute.
		/// </summary>
		/// <returns><c>true</c> if the specified database engine is supported by attribute; otherwise, <c>false</c>.</returns>
		public static bool Supports(this DatabasePlatformAttribute attribute, DatabaseEngine engine)
		{
			// A missing attribute means all engines are supported.
			if (attribute == null)
				return true;

			// Any overlapping flag is enough: an attribute for Oracle and MSSQL supports either.
			return (attribute.DatabaseEngine & engine) != 0;
		}

		/// <summary>
		/// Determines whether the specified database server type is supported by attribute.
		/// </summary>
		/// <param name="attribute"></param>
		/// <param name="platform"></param>
		/// <returns><c>true</c> if the specified database server type is supported by attribute; otherwise <c>false</c>.</returns>
		public static bool Supports(this DatabasePlatformAttribute attribute, DatabaseServerType platform)
		{
			if(attribute == null)
				return true;
			// The server type is converted to its engine flags before the bit test.
			return (attribute.DatabaseEngine & platform.GetDatabaseEngine()) != 0;
		}

		/// <inheritdoc cref="Supports(DatabasePlatformAttribute,DatabaseServerType)"/>
		public static bool Supports(this AliasByPlatformAttribute attribute, DatabaseServerType platform)
		{
			if(attribute == null)
				return true;
			return (attribute.DatabaseEngine & platform.GetDatabaseEngine()) != 0;
		}
	}
}
