using System;
using System.Diagnostics;
using System.Reflection;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Provides methods for checking compliance with platform calling method.
	/// </summary>
	public static class DatabasePlatformValidator
	{
		internal static void ThrowIfDatabaseNotSupported(DatabaseServerType databaseServerType)
		{
			// Any server type other than Sql, Oracle or PostgreSql is rejected.
			if (databaseServerType != DatabaseServerType.SqlServer &&
				databaseServerType != DatabaseServerType.Oracle &&
				databaseServerType != DatabaseServerType.PostgreSql)
				throw new PlatformNotSupportedException(databaseServerType.ToString());
		}

		/// <summary>
		/// Throws the <see cref="PlatformNotSupportedException"/> if the method does not support the specified platform.
		/// </summary>
		/// <param name="databaseServerType">Database type.</param>
		/// <exception cref="PlatformNotSupportedException"/>
		public static void ThrowIfPlatformNotSupportMethod(DatabaseServerType databaseServerType)
		{
			// Frame 1 is the caller of this method; inlining of that caller would make the wrong
			// method be checked.
			var callingFrame = new StackTrace().GetFrame(1);
			var callingMethod = callingFrame.GetMethod();
			ThrowIfPlatformNotSupported(callingMethod, databaseServerType);
		}

		/// <summary>
		/// Throws the <see cref="PlatformNotSupportedException"/> if the specified type does not support the specified platform.
		/// </summary>
		/// <param name="typeToCheck"></param>
		/// <param name="databaseServerType">Database type.</param>
		/// <exception cref="PlatformNotSupportedException"/>
		public static void ThrowIfPlatformNotSupportType(Type typeToCheck, DatabaseServerType databaseServerType)
		{
			if(!IsPlatformSupportType(typeToCheck, databaseServerType))
				throw new PlatformNotSupportedException(string.Format("'{0}' > '{1}'", typeToCheck.Name, databaseServerType));
		}

		/// <summary>
		/// Determines if the database supports the method.
		/// </summary>
		/// <param name="method">The method for checking.</param>
		/// <param name="databaseServerType">Database server type.</param>
		/// <returns>true if the database supports specified method; otherwise false.</returns>
		public static bool IsPlatformSupportMethod(MethodBase method, DatabaseServerType databaseServerType)
		{
			if (method == null)
				throw new ArgumentNullException("method");

			var attrs = (DatabasePlatformAttribute[])method.GetCustomAttributes(typeof(DatabasePlatformAttribute), false);
			// Missing attribute means supported; only the first of several attributes counts.
			return attrs.Length == 0 || attrs[0].Supports(databaseServerType.GetDatabaseEngine());
		}

		/// <summary>
		/// Determines whether the specified type supports platform.
		/// </summary>
		/// <param name="typeToCheck"></param>
		/// <param name="databaseServerType">Database server type.</param>
		/// <returns>true if the specified type supports platform; otherwise false.</returns>
		public static bool IsPlatformSupportType(Type typeToCheck, DatabaseServerType databaseServerType)
		{
			if (typeToCheck == null)
				throw new ArgumentNullException("typeToCheck");

			// Attributes are read with inherit false, so a base class's attribute does not apply.
			var attrs = (DatabasePlatformAttribute[])typeToCheck.GetCustomAttributes(typeof(DatabasePlatformAttribute), false);
			return attrs.Length == 0 || attrs[0].Supports(databaseServerType.GetDatabaseEngine());
		}
		
		private static void ThrowIfPlatformNotSupported(MethodBase method, DatabaseServerType databaseServerType)
		{
			if (!IsPlatformSupportMethod(method, databaseServerType))
				throw new PlatformNotSupportedException(string.Format("'{0}' > '{1}'", method.Name, databaseServerType));
		}
	}
}
