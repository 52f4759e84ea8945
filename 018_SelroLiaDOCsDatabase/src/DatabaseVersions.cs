/*
 * Holds fixed System.Version constants for SQL Server, PostgreSQL and Oracle, built once when the
 * type is initialized. They compare by major, minor, build and revision, in that order.
 */
using System;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Используется для определения версии базы данных.
	/// </summary>
	public static class DatabaseVersions
	{
		/// <summary>
		/// Используется для определения версии MS SQL Server.
		/// </summary>
		public static class SqlServer
		{
			public static readonly Version V2008R2 = new Version("10.50.0.0");
			public static readonly Version V2012 = new Version("11.00.2100.0");
			public static readonly Version V2016 = new Version("13.0.4474.0");
		}

		/// <summary>
		/// Используется для определения версии PostgreSQL.
		/// </summary>
		public static class PostgteSql
		{
			public static readonly Version V95 = new Version("9.5.0.0");
			public static readonly Version V9541 = new Version("9.5.4.1");
			public static readonly Version V96 = new Version("9.6.0.0");
			public static readonly Version V962 = new Version("9.6.2.0");
			public static readonly Version V10 = new Version("10.0.0.0");
			public static readonly Version V1033 = new Version("10.3.3");
			public static readonly Version V1040 = new Version("10.4");
			public static readonly Version V1041 = new Version("10.4.1");
			public static readonly Version V11 = new Version("11.0.0.0");
			public static readonly Version V12 = new Version("12.0.0.0");
		}

		/// <summary>
		/// Используется для определения версии Oracle.
		/// </summary>
		public static class Oracle
		{
			public static readonly Version V11GR1 = new Version("11.1.0.0");
			public static readonly Version V12CR1 = new Version("12.1.0.0");
			public static readonly Version V12CR2 = new Version("12.2.0.0");
			public static readonly Version V19C = new Version("19.0.0");
			public static readonly Version V21C = new Version("21.0.0");
		}
	}
}
