/*
 * Checks that a version packed into one integer matches the major, minor and build parts of a
 * product version string, and throws InvalidOperationException if they differ.
 */
using System;
using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Предоставляет методы, которые могут использоваться для проверки целостности версий продукта и схемы базы данных.
	/// </summary>
	public static class FormatVersionValidator
	{
		public static void ThrowIfDatabaseVersionWrong( int databaseVersion, string productVersion )
		{
			int major = databaseVersion / 10000000;
			int minor = databaseVersion / 100000 % 100;
			int build = databaseVersion / 1000 % 100;
			var databaseProductVersion = new Version( major, minor, build );
			var needProductVersion = new Version( productVersion );
			var needToRecreateDB = databaseProductVersion.Major != needProductVersion.Major || databaseProductVersion.Minor != needProductVersion.Minor || databaseProductVersion.Build != needProductVersion.Build;

			if ( needToRecreateDB )
			{
				throw new InvalidOperationException( string.Format( Resources.Resources.InvalidDatabaseVersion, databaseVersion, "18.0.3.0" ) );
			}
		}
	}
}
