/*
 * Turns a connection string into a provider-specific Database object in two steps.
 * ParseConnectionParameters reads the Provider key through DbConnectionStringBuilder, picks a
 * DatabaseProviders value in GetProvider and hands the builder to that provider's
 * connection-string parser. CreateGateway then maps the parsed parameters' provider to its
 * Database class. ParsePlatform reads the same key on its own to tell whether the process must run
 * 32-bit, and GetBuilderValue and TryGetBuilderValue are the shared key readers; the class keeps
 * no state.
 */
using System;
using System.Data.Common;

using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Providers.OleDb;
using SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro;
using SelroLia.DOCs.SqlMapper.Providers.Oracle;
using SelroLia.DOCs.SqlMapper.Providers.PostgreSql;
using SelroLia.DOCs.SqlMapper.Providers.SQLite;
using SelroLia.DOCs.SqlMapper.Providers.SqlServer;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Создает базу данных нужного поставщика по строке подключения или параметрам подключения.
	/// Поставщик задается ключом "Provider" строки подключения: имя из <see cref="DatabaseProviders"/>
	/// (SqlServer, PostgreSql, Oracle, SQLite); любое другое значение - поставщик OLE DB
	/// (VFPOLEDB - FoxPro) или расширение файла (csv, txt, xls...), открываемого через OLE DB.
	/// </summary>
	public static class DatabaseFactory
	{
		/// <summary>
		/// Compared as a case-insensitive prefix in both GetProvider and ParsePlatform, so a value
		/// with any suffix after these letters also counts as FoxPro.
		/// </summary>
		private const string FoxProProvider = "VFPOLEDB";

		/// <summary>
		/// Parsing comes first, so a blank string or a missing Provider key fails before any
		/// Database is built.
		/// </summary>
		public static Database CreateGateway(string connectionString)
		{
			return CreateGateway(ParseConnectionParameters(connectionString));
		}

		/// <summary>
		/// A provider value outside the six handled cases, such as an enum cast from an unknown
		/// number, throws NotSupportedException.
		/// </summary>
		public static Database CreateGateway(ConnectionParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			switch (parameters.DatabaseProvider)
			{
				case DatabaseProviders.SqlServer:
					return new SqlServerDatabase(parameters);
				case DatabaseProviders.PostgreSql:
					return new PostgreSqlDatabase(parameters);
				case DatabaseProviders.Oracle:
					return new OracleDatabase(parameters);
				case DatabaseProviders.SQLite:
					return new SQLiteDatabase(parameters);
				case DatabaseProviders.OleDb:
					return new OleDbDatabase(parameters);
				case DatabaseProviders.OleDbFoxPro:
					return new OleDbFoxProDatabase(parameters);
				default:
					throw new NotSupportedException($"Database provider '{parameters.DatabaseProvider}' is not supported");
			}
		}

		public static ConnectionParameters ParseConnectionParameters(string connectionString)
		{
			// Blank or whitespace-only text throws ArgumentNullException, not ArgumentException.
			if (string.IsNullOrWhiteSpace(connectionString))
				throw new ArgumentNullException(nameof(connectionString));

			var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			// The default branch takes the OleDb value that GetProvider returns for anything it
			// does not recognise; for example "Provider=csv" goes to the OLE DB parser with
			// DatabaseProviders.OleDb.
			switch (GetProvider(builder))
			{
				case DatabaseProviders.SqlServer:
					return SqlServerConnectionString.Parse(builder);
				case DatabaseProviders.PostgreSql:
					return PostgreSqlConnectionString.Parse(builder);
				case DatabaseProviders.Oracle:
					return OracleConnectionString.Parse(builder);
				case DatabaseProviders.SQLite:
					return SQLiteConnectionString.Parse(builder);
				case DatabaseProviders.OleDbFoxPro:
					return OleDbConnectionString.Parse(DatabaseProviders.OleDbFoxPro, builder);
				default:
					return OleDbConnectionString.Parse(DatabaseProviders.OleDb, builder);
			}
		}

		/// <summary>
		/// Поставщики OLE DB Jet и Visual FoxPro есть только 32-разрядные.
		/// </summary>
		public static ProcessPlatforms ParsePlatform(string connectionString)
		{
			// Unlike ParseConnectionParameters, blank input is not an error here; it just means no
			// platform restriction.
			if (string.IsNullOrWhiteSpace(connectionString))
				return ProcessPlatforms.AnyCPU;

			var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			// Reads the raw key instead of calling GetProvider, so a missing Provider returns
			// AnyCPU instead of throwing.
			var provider = GetBuilderValue(builder, Keywords.Provider);
			// For example "Provider=Microsoft.Jet.OLEDB.4.0" matches the second prefix and gives
			// x32, while "Provider=SqlServer" matches neither and gives AnyCPU.
			if (provider != null
				&& (provider.StartsWith(FoxProProvider, StringComparison.OrdinalIgnoreCase)
					|| provider.StartsWith("Microsoft.Jet.OLEDB", StringComparison.OrdinalIgnoreCase)))
				return ProcessPlatforms.x32;

			return ProcessPlatforms.AnyCPU;
		}

		/// <summary>
		/// Значение ключа строки подключения (без учета регистра); null, если ключа нет или значение пустое.
		/// </summary>
		public static string GetBuilderValue(this DbConnectionStringBuilder builder, string key)
		{
			if (builder == null)
				throw new ArgumentNullException(nameof(builder));

			if (!builder.TryGetValue(key, out var value))
				return null;

			// Convert.ToString turns a null stored value into an empty string, so a null value and
			// an empty value both come back as null.
			var text = Convert.ToString(value);
			return string.IsNullOrEmpty(text) ? null : text;
		}

		/// <summary>
		/// The key's value converted to T (invariant culture); false when the key is missing or
		/// empty.
		/// </summary>
		public static bool TryGetBuilderValue<T>(DbConnectionStringBuilder builder, string key, out T value)
		{
			// A null result covers both a missing key and an empty value, so false never tells
			// these two apart.
			var text = GetBuilderValue(builder, key);
			if (text == null)
			{
				value = default;
				return false;
			}

			// A value that cannot be converted, such as "abc" read as int, throws from
			// Convert.ChangeType instead of returning false.
			value = (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
			return true;
		}

		private static DatabaseProviders GetProvider(DbConnectionStringBuilder builder)
		{
			// The Provider key is required for parsing; without it this throws ArgumentException.
			var provider = GetBuilderValue(builder, Keywords.Provider);
			if (provider == null)
				throw new ArgumentException("Connection string has no Provider", nameof(builder));

			// Tested before the enum parse because a prefix such as "VFPOLEDB.1" would never parse
			// as an enum name.
			if (provider.StartsWith(FoxProProvider, StringComparison.OrdinalIgnoreCase))
				return DatabaseProviders.OleDbFoxPro;

			// Parsing ignores case, so "sqlserver" gives SqlServer. IsDefined rejects numeric
			// strings that fall outside the enum. The two OLE DB names are excluded, so
			// "Provider=OleDbFoxPro" ends as plain OleDb and only the VFPOLEDB prefix selects
			// FoxPro.
			if (Enum.TryParse(provider, true, out DatabaseProviders result) && Enum.IsDefined(typeof(DatabaseProviders), result)
				&& result != DatabaseProviders.OleDb && result != DatabaseProviders.OleDbFoxPro)
				return result;

			// Everything else, such as a file extension or a Jet provider name, is opened through
			// OLE DB.
			return DatabaseProviders.OleDb;
		}
	}
}
