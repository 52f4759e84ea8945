/*
 * Shared enums and constants for database work: value types, database providers, file extensions,
 * operators, sort order and transaction states. DatabaseValues also holds SQL fragments and size
 * limits.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public enum DataTypes
	{
		Unknown,
		Bool,
		Byte,
		Short,
		Int,
		Long,
		Float,
		Double,
		Decimal,
		String,
		Guid,
		DateTime,
		Date,
		Time,
		TimeSpan,
		ByteArray
	}

	public enum DatabaseProviders
	{
		/// <summary>
		/// Numbering starts at 1, so the default value 0 matches no provider.
		/// </summary>
		SqlServer = 1,
		PostgreSql = 2,
		Oracle = 3,
		SQLite = 4,
		OleDb = 5,
		OleDbFoxPro = 6
	}

	public static class DatabaseValues
	{
		public const string Null = "NULL";
		public const string Errors = "Errors";
		public const string RowNumber = "ROW_NUMBER";

		/// <summary>
		/// 256 * 1024 * 1024 works out to 268,435,456.
		/// </summary>
		internal const int MaxQuerySize = 256 * 1024 * 1024;
		internal const int MaxQueryParameters = 2090;

		internal const string TableAlias = "t";
		internal const string DataTableAlias = "d";

		/// <summary>
		/// Starts with CRLF, so WHERE begins a new line of the SQL text.
		/// </summary>
		internal const string Where = "\r\nWHERE";

		/// <summary>
		/// CRLF plus four spaces, so ON sits indented on its own line.
		/// </summary>
		internal const string On = "\r\n    ON";
	}

	public enum FileExtensions
	{
		xlsx, xls, accdb, mdb, dbf, csv, txt, db, sqlite
	}

	public enum LogicalOperator
	{
		And,
		Or
	}

	public enum Oper
	{
		Equal,
		NotEqual,
		GreaterThan,
		GreaterThanOrEqual,
		LessThan,
		LessThanOrEqual,
		Is,
		IsNot,
		Like,
		NotLike,
	}

	public enum ProcessPlatforms
	{
		AnyCPU,
		x32,
		x64
	}

	public enum SchemaItems
	{
		Index,

		UserTable
	}

	public enum SortOrder
	{
		Unspecified,
		Ascending,
		Descending
	}

	public enum TransactionState
	{
		None,
		Opened,
		Commited,
		Rollbacked
	}
}
