/*
 * Kinds of database items such as columns, tables, views, procedures and functions. Every member
 * except the default carries a Platform attribute holding a combination of DatabaseEngine flags.
 */
namespace SelroLia.DOCs.DatabaseObjects
{
	using System.Data.Common;

	using SelroLia.DOCs.Common;

	public enum RDBMSItemType
	{
        /// <summary>
        /// Set to default, which is 0, so an uninitialized field or a zeroed value reads as
        /// UnknownRDBMSItem. It is the only member without a Platform attribute.
        /// </summary>
        UnknownRDBMSItem = default,

		/// <summary>
		/// IsColumn lists the SQL Server versions from 2005 to 2017 and Sqlite, but no Oracle or
		/// Postgres values.
		/// </summary>
		[Platform(DatabaseEngine.SqlServer2005 | DatabaseEngine.SqlServer2008 | DatabaseEngine.SqlServer2012 | DatabaseEngine.SqlServer2014 | DatabaseEngine.SqlServer2016 | DatabaseEngine.SqlServer2017 | DatabaseEngine.Sqlite)]
		IsColumn,

		/// <summary>
		/// IsSystemTable, IsUserTable, ExecIsStartup, IsExtendedProc and IsExecuted use
		/// DatabaseEngine.All instead of a list of engines.
		/// </summary>
		[Platform(DatabaseEngine.All)]
		IsSystemTable,

		/// <summary>
		/// IsTable shares one engine list with IsView, IsInlineFunction, IsProcedure,
		/// IsScalarFunction and IsTableFunction: the SQL Server versions, the Oracle versions from
		/// 9i to 18c, Postgres and Sqlite. A change to that list has to be repeated on each of
		/// these members.
		/// </summary>
		[Platform(DatabaseEngine.SqlServer2005 | DatabaseEngine.SqlServer2008 | DatabaseEngine.SqlServer2012 | DatabaseEngine.SqlServer2014 | DatabaseEngine.SqlServer2016 | DatabaseEngine.SqlServer2017 | DatabaseEngine.Oracle9i | DatabaseEngine.Oracle10g | DatabaseEngine.Oracle11g | DatabaseEngine.Oracle12c | DatabaseEngine.Oracle18c | DatabaseEngine.Postgres | DatabaseEngine.Sqlite)]
		IsTable,

		[Platform(DatabaseEngine.All)]
		IsUserTable,

		[Platform(DatabaseEngine.SqlServer2005 | DatabaseEngine.SqlServer2008 | DatabaseEngine.SqlServer2012 | DatabaseEngine.SqlServer2014 | DatabaseEngine.SqlServer2016 | DatabaseEngine.SqlServer2017 | DatabaseEngine.Oracle9i | DatabaseEngine.Oracle10g | DatabaseEngine.Oracle11g | DatabaseEngine.Oracle12c | DatabaseEngine.Oracle18c | DatabaseEngine.Postgres | DatabaseEngine.Sqlite)]
        IsView,
        
		[Platform(DatabaseEngine.All)]
		ExecIsStartup,

		[Platform(DatabaseEngine.All)]
		IsExtendedProc,

		[Platform(DatabaseEngine.All)]
		IsExecuted,

		[Platform(DatabaseEngine.SqlServer2005 | DatabaseEngine.SqlServer2008 | DatabaseEngine.SqlServer2012 | DatabaseEngine.SqlServer2014 | DatabaseEngine.SqlServer2016 | DatabaseEngine.SqlServer2017 | DatabaseEngine.Oracle9i | DatabaseEngine.Oracle10g | DatabaseEngine.Oracle11g | DatabaseEngine.Oracle12c | DatabaseEngine.Oracle18c | DatabaseEngine.Postgres | DatabaseEngine.Sqlite)]
		IsInlineFunction,

		[Platform(DatabaseEngine.SqlServer2005 | DatabaseEngine.SqlServer2008 | DatabaseEngine.SqlServer2012 | DatabaseEngine.SqlServer2014 | DatabaseEngine.SqlServer2016 | DatabaseEngine.SqlServer2017 | DatabaseEngine.Oracle9i | DatabaseEngine.Oracle10g | DatabaseEngine.Oracle11g | DatabaseEngine.Oracle12c | DatabaseEngine.Oracle18c | DatabaseEngine.Postgres | DatabaseEngine.Sqlite)]
		IsProcedure,

		[Platform(DatabaseEngine.SqlServer2005 | DatabaseEngine.SqlServer2008 | DatabaseEngine.SqlServer2012 | DatabaseEngine.SqlServer2014 | DatabaseEngine.SqlServer2016 | DatabaseEngine.SqlServer2017 | DatabaseEngine.Oracle9i | DatabaseEngine.Oracle10g | DatabaseEngine.Oracle11g | DatabaseEngine.Oracle12c | DatabaseEngine.Oracle18c | DatabaseEngine.Postgres | DatabaseEngine.Sqlite)]
		IsScalarFunction,

		[Platform(DatabaseEngine.SqlServer2005 | DatabaseEngine.SqlServer2008 | DatabaseEngine.SqlServer2012 | DatabaseEngine.SqlServer2014 | DatabaseEngine.SqlServer2016 | DatabaseEngine.SqlServer2017 | DatabaseEngine.Oracle9i | DatabaseEngine.Oracle10g | DatabaseEngine.Oracle11g | DatabaseEngine.Oracle12c | DatabaseEngine.Oracle18c | DatabaseEngine.Postgres | DatabaseEngine.Sqlite)]
		IsTableFunction
	}
}
