/*
 * Static helpers that build, parse and classify SQL identifiers and expressions for SQL Server,
 * PostgreSQL and Oracle. Most public methods switch on DatabaseServerType and hand the work to
 * MsSqlExtensions, PostgreSqlExtensions or OracleExtensions. The rest parse field strings
 * directly. IsFullFieldName and IsExplicitFieldValue store their answers in four shared HashSets
 * guarded by one ReaderWriterLockSlim and update hit, miss and reset counters. A set is emptied
 * entirely once it grows past a size limit. A separate process-wide counter hands out increasing
 * ids through GetNextUniqueId.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Database
{
	public static class CommonSqlExtensions
	{
		#region Static fields

		/// <summary>
		/// Size limit for each cache set. The clear happens only when Count exceeds this, so a set
		/// can reach 64001 entries; the next add then clears it and leaves one entry.
		/// </summary>
		private const int _maxCachedItems = 64000;
		
		public const int DecimalScale = 10;

		/// <summary>
		/// Prefix for SQL Server temp tables, repeated once for local and twice for global names in
		/// GetTempTableName.
		/// </summary>
		internal const char SqlServerTempTableSign = '#';
		internal const char SqlServerVariableSign = '@';

		/// <summary>
		/// One lock serves all four caches: lookups take the read lock and adds take the write
		/// lock. A lookup followed by an add is not atomic, so two threads may both miss and both
		/// add the same string; the set ignores the duplicate but the miss counter counts it twice.
		/// </summary>
		private static readonly ReaderWriterLockSlim _cachesLock = new ReaderWriterLockSlim();
		/// <summary>
		/// Not anchored, so it matches a bracketed pair anywhere in the text: "[t].[Name]",
		/// "[s].[t].[c]" and "x [t].[Name] y" all count as full names.
		/// </summary>
		private static readonly Regex _sqlBrackets = new Regex(@"\[[^\[\]]+\]\.\[[^\[\]]+\]", RegexOptions.Compiled); 
		/// <summary>
		/// Anchored to the whole string with exactly two quoted parts: "\"t\".\"Name\"" matches,
		/// while "\"s\".\"t\".\"c\"" and an unquoted t.Name do not. It serves both PostgreSQL and
		/// Oracle.
		/// </summary>
		private static readonly Regex _postgreBrackets = new Regex(@"^""[^""]+""\.""[^""]+""$", RegexOptions.Compiled);

		#region Caches:

		/// <summary>
		/// Strings that IsExplicitFieldValue classed as values or expressions (answer true);
		/// _columnNamesCache holds its false answers.
		/// </summary>
		private static readonly HashSet<string> _valueAsColumnNamesCache = new HashSet<string>(1024);
		private static readonly HashSet<string> _columnNamesCache = new HashSet<string>(1024);
		/// <summary>
		/// True and false answers of IsFullFieldName. Every cache is keyed only by the exact
		/// string, so the same text shares one answer across all database platforms.
		/// </summary>
		private static readonly HashSet<string> _columnFullNamesCache = new HashSet<string>(1024);
		private static readonly HashSet<string> _columnNotFullNamesCache = new HashSet<string>(1024);

		/// <summary>
		/// Changed only through Interlocked; the public getters read them without a lock, so a read
		/// taken mid-update may be slightly behind.
		/// </summary>
		private static long _cacheHitCount = 0;
		private static long _cacheMissCount = 0;
		private static long _cacheResetCount = 0;

		public static long CacheHitCount
		{
			get
			{
				return _cacheHitCount;
			}
		}

		public static long CacheMissCount
		{
			get
			{
				return _cacheMissCount;
			}
		}

		public static long CacheResetCount
		{
			get
			{
				return _cacheResetCount;
			}
		}

		#endregion

		private static long _nextId;

		#endregion

		#region Static methods

		/// <summary>
		/// With the default of -1, the next GetNextUniqueId returns 0. The assignment is not
		/// interlocked, so a reset that overlaps concurrent increments may lose one side.
		/// </summary>
		public static void ResetUniqueId(long toValue = -1)
		{
			_nextId = toValue;
		}

		public static long GetNextUniqueId()
		{
			// Interlocked.Increment returns the new value, so concurrent callers each get a
			// distinct id; after ResetUniqueId(5) the next call returns 6.
			return Interlocked.Increment(ref _nextId);
		}

		private static bool ExistsInCache(HashSet<string> cache, string fieldName)
		{
			// Under the read lock many threads can test membership at the same time; adds must
			// wait for the write lock.
			using (var sync = new ReadLockSlimHelper(_cachesLock, 60000))
			{
				return cache.Contains(fieldName);
			}
		}
		public static string AddBrackets(string schema, DatabaseServerType databaseServer, Version platformVersion, string name)
		{
			switch (databaseServer)
			{
				case DatabaseServerType.PostgreSql:
					// The platform helpers take (schema, name, version), which is a different
					// argument order than this method.
					return PostgreSqlExtensions.AddBrackets(schema, name, platformVersion);
				case DatabaseServerType.Oracle:
					return OracleExtensions.AddBrackets(schema, name, platformVersion);
				case DatabaseServerType.SqlServer:
					return MsSqlExtensions.AddBrackets(schema, name, platformVersion);
				default:
					throw new NotSupportedException(databaseServer.EnumToString());
			}
		}

		/// <summary>
		/// Checks " AS " first (case-insensitive, current culture), then falls back to the last
		/// dot. Examples: "t.Name AS N" gives "N", "dbo.t.Name" gives "Name" and "Name" is returned
		/// as is. A match at position 0 is ignored by the "&gt; 0" tests. The text after " AS " is
		/// not trimmed.
		/// </summary>
		public static string ExtractFieldAlias(this string fullFieldName)
		{
			if (string.IsNullOrEmpty(fullFieldName))
				return fullFieldName;

			//берем последний as
			var index = fullFieldName.LastIndexOf(" AS ", StringComparison.CurrentCultureIgnoreCase);
			if (index > 0)
				return fullFieldName.Substring(index + 4);

			index = fullFieldName.LastIndexOf('.');
			if (index > 0)
				return fullFieldName.Substring(index + 1);

			return fullFieldName;
		}

		/// <summary>
		/// Drops the alias: "t.Name AS N" and "t.Name N" both give "t.Name". Without " AS ",
		/// everything from the last space onward is cut, whatever follows it.
		/// </summary>
		public static string ExtractFieldName(this string fullFieldName)
		{
			if (string.IsNullOrEmpty(fullFieldName))
				return fullFieldName;

			//если есть as, берем название до него
			var index = fullFieldName.LastIndexOf(" AS ", StringComparison.CurrentCultureIgnoreCase);
			if (index > 0)
				return fullFieldName.Substring(0, index).Trim();

			//если есть пробелы, берем строку до пробела
			index = fullFieldName.LastIndexOf(' ');
			if (index > 0)
				return fullFieldName.Substring(0, index).Trim();

			return fullFieldName;
		}

		public static string ExtractFieldNameOnly(this string fullFieldName)
		{
			if (string.IsNullOrEmpty(fullFieldName))
				return fullFieldName;

			fullFieldName = ExtractFieldName(fullFieldName);

			// After the alias is removed, "dbo.t.Name" yields "Name" (third part), "t.Name" yields
			// "Name" and "Name" yields itself. With four or more parts it still returns the third.
			var parts = fullFieldName.Split('.');
			return parts.Length > 2 ? parts[2] : parts.Length > 1 ? parts[1] : parts[0];
		}

		/// <summary>
		/// Unlike ExtractFieldNameOnly, this does not strip an alias first. "t.Name AS N" gives
		/// "t", "dbo.t.Name" gives "t", and a name without dots gives an empty string.
		/// </summary>
		public static string ExtractFieldTableName(this string fullFieldName)
		{
			if (string.IsNullOrEmpty(fullFieldName))
				return string.Empty;

			var parts = fullFieldName.Split('.');
			return parts.Length > 2 ? parts[1] : parts.Length > 1 ? parts[0] : string.Empty;
		}

		public static string ExtractAlias(this string tableName)
		{
			if (string.IsNullOrEmpty(tableName))
				return tableName;

			if (tableName.Contains(' '))
			{
				// Takes the last space-separated word as the alias: "dbo.Table t" gives "t". Then
				// surrounding quotes are trimmed, followed by '[' and ']', so "[Table]" gives
				// "Table".
				var parts = tableName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				tableName = parts.Length > 0 ? parts[parts.Length - 1] : tableName;
			}

			return tableName.Trim('\"').Trim('[').Trim(']');
		}

		/// <summary>
		/// Shared by IsFullFieldName; every add counts as a cache miss, because adds happen only
		/// after a lookup failed.
		/// </summary>
		private static void AddToCache(HashSet<string> cache, string value)
		{
			using (var sync = new WriteLockSlimHelper(_cachesLock, 60000))
			{
				// Обнуляем кэш для предотвращения переполнения памяти.
				if (cache.Count > _maxCachedItems)
				{
					Interlocked.Increment(ref _cacheResetCount);
					cache.Clear();
				}

				Interlocked.Increment(ref _cacheMissCount);

				cache.Add(value);
			}
		}

		/// <summary>
		/// Returns its flag so that callers can store and return a classification in one statement:
		/// true lands in the values cache and false in the column-names cache.
		/// </summary>
		private static bool AddToCache(string fieldName, bool useValuesCache)
		{
			var cache = useValuesCache ? _valueAsColumnNamesCache : _columnNamesCache;

			using (var sync = new WriteLockSlimHelper(_cachesLock, 60000))
			{
				// Обнуляем кэш для предотвращения переполнения памяти.
				if (cache.Count > _maxCachedItems)
				{
					Interlocked.Increment(ref _cacheResetCount);
					cache.Clear();
				}

				Interlocked.Increment(ref _cacheMissCount);

				cache.Add(fieldName);
			}

			return useValuesCache;
		}


		/// <summary>
		/// Heuristic test for a call expression. First rule: text not starting with '(' that has
		/// balanced parentheses and more than five spaces counts as a call. Spaces are counted on
		/// the untrimmed input, so trailing spaces count too. Otherwise the text must end with ')'
		/// and contain '('. After trimming, the part before the first '(' must contain no Cyrillic
		/// letters.
		/// </summary>
		internal static bool IsStoredProcedureCall(this string fieldName)
		{
			if (String.IsNullOrEmpty(fieldName))
				return false;
			//Пойдем по более простому варианту

			var fieldNameTrimmedEnd = fieldName.TrimEnd();
			var potentialCall = fieldNameTrimmedEnd.StartsWith('(');
			var potentialProc = fieldNameTrimmedEnd.EndsWith(')');
			var openBrackets = Regex.Matches(fieldName, "\\(").Count;
			var closeBrackets = Regex.Matches(fieldName, "\\)").Count;
			var spaces = Regex.Matches(fieldName, " ").Count;

			if (!potentialCall && openBrackets > 0 && openBrackets == closeBrackets && spaces > 5)
				return true;

			if (!potentialProc || openBrackets <= 0)
				return false;

			fieldNameTrimmedEnd = fieldNameTrimmedEnd.TrimBrackets('(', ')');
			// Drops one leftover leading '(' so the IndexOf('(') below finds the call's own
			// parenthesis.
			if (fieldNameTrimmedEnd.Length > 0 && fieldNameTrimmedEnd[0] == '(')
				fieldNameTrimmedEnd = fieldNameTrimmedEnd.Substring(1);

			if (!fieldNameTrimmedEnd.EndsWith(')') || !fieldNameTrimmedEnd.Contains('('))
				return false;

			return !fieldNameTrimmedEnd.Substring(0, fieldNameTrimmedEnd.IndexOf('(')).IsContainsCyrillic();
		}

		public static bool IsFullFieldName(DatabaseServerType databaseServer, string fieldName)
		{
			if (String.IsNullOrWhiteSpace(fieldName))
				return false;

			if (UniqueNaming.IsAutoGeneratedAlias(fieldName))
				return true;

			Boolean result;

			if (ExistsInCache(_columnFullNamesCache, fieldName))
			{
				Interlocked.Increment(ref _cacheHitCount);
				return true;
			}

			if (ExistsInCache(_columnNotFullNamesCache, fieldName))
			{
				Interlocked.Increment(ref _cacheHitCount);
				return false;
			}

			switch (databaseServer)
			{
				case DatabaseServerType.SqlServer:
					result = _sqlBrackets.IsMatch(fieldName);
					break;
				case DatabaseServerType.PostgreSql:
				case DatabaseServerType.Oracle:
					result = _postgreBrackets.IsMatch(fieldName);
					break;
				default:
					throw new PlatformNotSupportedException(databaseServer.EnumToString());
			}

			AddToCache(result ? _columnFullNamesCache : _columnNotFullNamesCache, fieldName);
			return result;
		}

		/// <summary>
		/// Decides whether the text is a value or expression rather than a plain column name; per
		/// the comment below, a false result marks text that gets quoted. Every path that gets past
		/// the cache lookups stores its answer under the raw input. Recursive calls for operands
		/// cache those operands as well.
		/// </summary>
		public static bool IsExplicitFieldValue(DatabaseServerType databaseServer, string fieldName)
		{
			// полагаем, что пустая строка - это пустое значение, которое не надо кавычить
			if (string.IsNullOrWhiteSpace(fieldName))
				return false;

			if (ExistsInCache(_columnNamesCache, fieldName))
			{
				Interlocked.Increment(ref _cacheHitCount);
				return false;
			}

			if (ExistsInCache(_valueAsColumnNamesCache, fieldName))
			{
				Interlocked.Increment(ref _cacheHitCount);
				return true;
			}

			// Classification works on a lowercased, trimmed copy, while the cache key stays the
			// original string. So " x" and "x" are separate entries with the same answer.
			var lowerFieldName = fieldName.ToLowerInvariant().Trim();

			// Sort terms such as "Name desc" count as expressions.
			if (lowerFieldName.EndsWith(" desc") || lowerFieldName.EndsWith(" asc"))
				return AddToCache(fieldName, true);

			if (lowerFieldName == "*" || lowerFieldName.EndsWith(".*"))
				return AddToCache(fieldName, true);

			bool isExplicit = fieldName.IsSqlNumeric()
				|| fieldName.IsInQuotes()
				|| fieldName.IsInBrackets()
				|| IsStoredProcedureCall(fieldName)
				|| databaseServer == DatabaseServerType.Oracle && fieldName.EndsWithOracleParameter()
				|| fieldName.EndsWith('\"')
				|| fieldName.EndsWith(']')
				|| fieldName.StartsWith('@')
				|| fieldName.StartsWith(':');

			// Oracle sequence references: "seq.nextval", or a quoted part followed by .nextval,
			// e.g. s."seq".nextval, where ".\"" at index 1 precedes ".nextval" at index 7.
			if (!isExplicit && databaseServer == DatabaseServerType.Oracle)
			{
				// функция, разыменование или последовательность
				int quot = lowerFieldName.IndexOf(".\"");
				int seq = lowerFieldName.IndexOf(".nextval", StringComparison.OrdinalIgnoreCase);
				isExplicit = (quot >= 0 && seq > quot) || lowerFieldName.EndsWith(".nextval", StringComparison.OrdinalIgnoreCase);
			}

			if (isExplicit)
				return AddToCache(fieldName, true);

			var bracketsStart = fieldName.IndexOf('(');
			var bracketsFinish = fieldName.IndexOf(')');
			var openBracketsCount = fieldName.Count(x => x == '(');
			var closeBracketsCount = fieldName.Count(x => x == ')');

			// Only the right operand decides when there is exactly one operator: "a+b" is explicit
			// only if "b" is. With two or more operators, as in "a+b+c", the answer is true
			// without further checks.
			bool CheckForOperation(string fieldNameToCheck, char @operator)
			{
				if (!fieldNameToCheck.Contains(@operator))
					return false;

				var parts = fieldNameToCheck.Split(@operator);
				if (parts.Length > 2)
					return true;
				return IsExplicitFieldValue(databaseServer, parts[1]);
			}

			//Проверим на функции, считая количество пробелов перед ними
			if (bracketsStart >= 0 && bracketsFinish > bracketsStart)
			{
				// A function call is recognized when nothing before the first '(' contains a
				// space, the '(' is not the first character and the parentheses balance. "round(x,
				// 2)" qualifies; "a (b)" and "(x)" fall through.
				var spacesCount = fieldName.Substring(0, bracketsStart).Count(x => x == ' ');
				// поправка, чтобы сложные функции типа round(x, n) не кавычить
				if (openBracketsCount == closeBracketsCount && spacesCount == 0 && bracketsStart > 0)
					return AddToCache(fieldName, true);
			}

			if (lowerFieldName.StartsWith("null as "))
				return AddToCache(fieldName, true);

			// An unquoted expression carrying an alias, such as "t.Name as N", is explicit; text
			// starting with a quote or bracket skips this rule.
			if (!lowerFieldName.StartsWith('\"') && !lowerFieldName.StartsWith('[') && lowerFieldName.Contains(" as "))
				return AddToCache(fieldName, true);

			// From here on every check of lowerFieldName sees it without spaces.
			lowerFieldName = lowerFieldName.Replace(" ", "");
			if (lowerFieldName == "null")
				return AddToCache(fieldName, true);

			if (databaseServer == DatabaseServerType.PostgreSql)
			{
				// A PostgreSQL cast with exactly one "::", such as "x::int", is explicit;
				// "a::b::c" splits into three parts and falls through.
				if (fieldName.Contains("::") && fieldName.Split(new[] { "::" }, StringSplitOptions.None).Length == 2)
					return AddToCache(fieldName, true);
			}

			// Проверяем строковые операции со значениями

			var stringOperator = databaseServer == DatabaseServerType.SqlServer ? "+" : "||";
				
			// For SQL Server ("+") and Oracle ("||"), the space-free text is split on the
			// concatenation operator and each operand is classified recursively. One explicit
			// operand makes the whole text explicit. PostgreSQL gets "||" assigned but skips this
			// block.
			if (databaseServer == DatabaseServerType.SqlServer ||
				databaseServer == DatabaseServerType.Oracle)
			{
				if (fieldName.Contains(stringOperator))
				{
					var sibFieldNames = fieldName.Replace(" ", String.Empty).Split(new[] { stringOperator }, StringSplitOptions.None);

					foreach (var subFieldName in sibFieldNames)
					{
						if (IsExplicitFieldValue(databaseServer, subFieldName))
							return AddToCache(fieldName, true);
					}
				}
			}

			// Runs for every platform on the space-free lowercase text, after the concatenation
			// check above.
			if (CheckForOperation(lowerFieldName, '+')) // в oracle есть только конкатенация ||, а +, может быть, как математическая операция
				return AddToCache(fieldName, true);

			// Everything not matched above is treated as a plain column name and cached as such.
			return AddToCache(fieldName, false);
		}

		public static ParameterTypeId GetParameterTypeId(this DatabaseServerType databaseServer, string dbTypeName)
		{
			// Rejects whitespace as well as null, both with ArgumentNullException.
			if (string.IsNullOrWhiteSpace(dbTypeName))
				throw new ArgumentNullException(nameof(dbTypeName));

			switch (databaseServer)
			{
				case DatabaseServerType.SqlServer:
					return MsSqlExtensions.GetParameterTypeId(dbTypeName);
				case DatabaseServerType.Oracle:
					return OracleExtensions.GetParameterTypeId(dbTypeName);
				case DatabaseServerType.PostgreSql:
					return PostgreSqlExtensions.GetParameterTypeId(dbTypeName);
				default:
					throw new NotSupportedException(databaseServer.EnumToString());
			}
		}

		public static String GetFieldAsPathItem(DatabaseGateway database, String fieldName, String alias = null)
		{
			// Passes SystemFunctions.Concat a single string: the string cast of the field between
			// the quoted literals '[' and ']'. The optional alias is applied through
			// Naming.GetFieldName with an empty table name.
			var result = database.SystemFunctions.Concat("\'[\'" + database.SystemFunctions.CastToString(fieldName) + "\']\'");
			if (!String.IsNullOrWhiteSpace(alias))
				result = database.Naming.GetFieldName(String.Empty, result, alias);
			return result;
		}

		public static String AddSchema(this String schema, DatabaseServerType platform, String itemName)
		{
			switch (platform)
			{
				case DatabaseServerType.SqlServer:
					return MsSqlExtensions.AddSchema(schema, itemName);
				case DatabaseServerType.PostgreSql:
					return PostgreSqlExtensions.AddSchema(schema, itemName);
				case DatabaseServerType.Oracle:
					return OracleExtensions.AddSchema(schema, itemName);
				default:
					throw new PlatformNotSupportedException(platform.EnumToString());
			}
		}

		public static string GetTableNameOnly(this string schema, DatabaseServerType platform, string tableName)
		{
			switch (platform)
			{
				case DatabaseServerType.SqlServer:
					return MsSqlExtensions.GetTableNameOnly(schema, tableName);
				case DatabaseServerType.PostgreSql:
					return PostgreSqlExtensions.GetTableNameOnly(schema, tableName);
				case DatabaseServerType.Oracle:
					return OracleExtensions.GetTableNameOnly(schema, tableName);
				default:
					throw new PlatformNotSupportedException(platform.EnumToString());
			}
		}
		
		/// <summary>
		/// Возвращает имя таблицы 
		/// </summary>
		/// <param name="schema">схема данных</param>
		/// <param name="platform">платформа базы данных</param>
		/// <param name="tableName">название таблицы</param>
		/// <returns>Имя таблицы в верхнем регистре</returns>
		public static string GetNormalizedTableName(this string schema, DatabaseServerType platform, string tableName)
		{
			// Upper-casing uses the current culture, so the result can depend on the thread's
			// culture settings.
			return GetTableNameOnly(schema, platform, tableName).ToUpper(CultureInfo.CurrentCulture);
		} 

		public static string GetCheckCycleTerm(DatabaseGateway database, string fieldName, string pathFieldName)
		{
			var item = GetFieldAsPathItem(database, fieldName, null);
			// Builds the same bracketed item as GetFieldAsPathItem, without an alias, and passes
			// it with the path column to SystemFunctions.IndexOf.
			return database.SystemFunctions.IndexOf(item, pathFieldName);
		}

		public static bool IsPlatformParameter(this DatabaseServerType platform, DbParameter parameter)
		{
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));

			// Compares full type names instead of using type checks, so a subclass of a provider
			// parameter does not match. Unknown platforms return false rather than throwing.
			var typeName = parameter.GetType().FullName;

			switch (platform)
			{
				case DatabaseServerType.SqlServer:
					return typeName == typeof(System.Data.SqlClient.SqlParameter).FullName;
				case DatabaseServerType.PostgreSql:
					return typeName == typeof(Npgsql.NpgsqlParameter).FullName;
				case DatabaseServerType.Oracle:
					return typeName == typeof(global::Oracle.ManagedDataAccess.Client.OracleParameter).FullName;
				default:
					return false;
			}
		}

		public static String MaskConnectionString(String connectionString)
		{
			if (String.IsNullOrWhiteSpace(connectionString))
				return connectionString;

			// The builder throws ArgumentException on a malformed string. The result is the
			// builder's rebuilt text with the Password key removed, so its formatting can differ
			// from the input.
			var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			builder.Remove("Password");

			return builder.ConnectionString;
		}

		public static string BuildHintsString<T>(this DatabaseServerType platform, params T[] hints)
			where T : Enum
		{
			// Enum hints are turned into upper-case names and then sent through the string
			// overload for the platform dispatch.
			return BuildHintsString(platform, Array.ConvertAll(hints, item => item.EnumToString().ToUpperInvariant()));
		}

		public static string BuildHintsString(this DatabaseServerType platform, string[] hints)
		{
			switch (platform)
			{
				case DatabaseServerType.SqlServer:
					return MsSqlExtensions.BuildHintsString(hints);
				case DatabaseServerType.PostgreSql:
					return PostgreSqlExtensions.BuildHintsString(hints);
				case DatabaseServerType.Oracle:
					return OracleExtensions.BuildHintsString(hints);
				default:
					throw new PlatformNotSupportedException(platform.EnumToString());
			}
		}

		public static int GetMaxSize(DatabaseServerType platform, ParameterTypeId type)
		{
			switch (platform)
			{
				case DatabaseServerType.SqlServer:
					return MsSqlExtensions.GetMaxSize(type);
				case DatabaseServerType.PostgreSql:
					return PostgreSqlExtensions.GetMaxSize(type);
				case DatabaseServerType.Oracle:
					return OracleExtensions.GetMaxSize(type);
				default:
					throw new PlatformNotSupportedException(platform.EnumToString());
			}
		}

		public static string GetQueryText(this IQueryText query, DatabaseServerType platform)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));

			switch (platform)
			{
				case DatabaseServerType.SqlServer:
					return query.GetSqlText();
				case DatabaseServerType.Oracle:
					return query.GetOracleText();
				case DatabaseServerType.PostgreSql:
					return query.GetPostgreSqlText();
				default:
					// Unlike the other dispatchers, this one logs the unsupported platform before
					// throwing.
					string message = string.Format(Strings.Texts.UnsupportedDatabasePlatform, platform.EnumToString());
					NLog.Extensions.NLogHelper.Log.Error(message);
					throw new PlatformNotSupportedException(message);
			}
		}

		public static string RemoveParentheses(this string name)
		{
			// An empty string also throws ArgumentNullException. Only one pair of matching [] or
			// "" around the whole name is removed.
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException(nameof(name));

			if (name.StartsWith('[') && name.EndsWith(']'))
				return name.Substring(1, name.Length - 2);

			if (name.StartsWith('\"') && name.EndsWith('\"'))
				return name.Substring(1, name.Length - 2);

			return name;
		}

		/// <summary>
		/// Turns a LIKE-style mask into a match pattern, with '_' becoming '.'. "%abc%" gives
		/// "abc", "%abc" gives ".*abc$" (or "(*)abc$") and "abc%" gives "^abc.*". "abc" and the
		/// empty string get anchored at both ends as "^abc$" and "^$". prepareForRegexp affects
		/// only the one-sided cases. Null input throws on Length.
		/// </summary>
		public static string PrepareMatchMaskPattern(this string pattern, bool prepareForRegexp = false)
		{
			if (pattern.Length > 0)
			{
				pattern = pattern.Replace('_', '.');
				if (pattern.Length > 1 && pattern[0] == '%' && pattern[pattern.Length - 1] == '%')
					return pattern.Substring(1, pattern.Length - 2);
				if (pattern[0] == '%')
					return (prepareForRegexp ? ".*" : "(*)") + pattern.Substring(1) + "$";
				if (pattern[pattern.Length - 1] == '%')
					return "^" + pattern.Substring(0, pattern.Length - 1) + (prepareForRegexp ? ".*" : "(*)");
			}
			return "^" + pattern + "$";
		}

		public static string PrepareMatchMaskPatternForPostgreSql(string pattern)
		{
			if(string.IsNullOrEmpty(pattern))
				return pattern;

			var result = pattern;

			var doubles = new Dictionary<char, char>
			{
				{ '*', '%' }
			};

			// Replaces '*' with '%' unless it directly follows '!', which is left in place: "!*x*"
			// becomes "!*x%".
			for (int i = 0; i < result.Length; i++)
			{
				char c = result[i];

				if (doubles.TryGetValue(c, out var replacingChar))
				{
					if (i == 0 || result[i - 1] != '!')
					{
						result = result.Remove(i, 1).Insert(i++, $"{replacingChar}");
					}
				}
			}

			return result;
		}

		public static string ConvertDefaultValue(DatabaseServerType fromDatabaseServer, DatabaseGateway toDatabase, ParameterTypeId parameterType, string fromDefaultValue)
		{
			if (toDatabase == null)
				throw new ArgumentNullException(nameof(toDatabase));

			// An unchanged platform or a blank default returns the input as is. Pairs with no
			// converter below, such as a target of Oracle, also pass through unchanged.
			if (fromDatabaseServer == toDatabase.DatabaseServer || string.IsNullOrWhiteSpace(fromDefaultValue))
				return fromDefaultValue;

			switch (fromDatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					return ConvertFromSqlServerDefaultValue(toDatabase, parameterType, fromDefaultValue);
				case DatabaseServerType.PostgreSql:
					return ConvertFromPostgreSqlDefaultValue(toDatabase, parameterType, fromDefaultValue);
				case DatabaseServerType.Oracle:
					return ConvertFromOracleDefaultValue(toDatabase, parameterType, fromDefaultValue);
			}

			return fromDefaultValue;
		}

		private static string ConvertFromSqlServerDefaultValue(DatabaseGateway toDatabase, ParameterTypeId parameterType, string fromDefaultValue)
		{
			if (toDatabase.DatabaseServer == DatabaseServerType.PostgreSql)
				return ConvertSqlToPostgreSqlDefaultValue(toDatabase, parameterType, fromDefaultValue);

			return fromDefaultValue;
		}

		private static string ConvertFromPostgreSqlDefaultValue(DatabaseGateway toDatabase, ParameterTypeId parameterType, string fromDefaultValue)
		{
			if (toDatabase.DatabaseServer == DatabaseServerType.SqlServer)
				return ConvertPostgreSqlToSqlDefaultValue(toDatabase, parameterType, fromDefaultValue);

			return fromDefaultValue;
		}

		private static string ConvertFromOracleDefaultValue(DatabaseGateway toDatabase, ParameterTypeId parameterType, string fromDefaultValue)
		{
			switch (toDatabase.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					return ConvertOracleToSqlDefaultValue(toDatabase, parameterType, fromDefaultValue);
				case DatabaseServerType.PostgreSql:
					return ConvertOracleToPostgreSqlDefaultValue(toDatabase, parameterType, fromDefaultValue);
			}

			return fromDefaultValue;
		}

		private static string ConvertSqlToPostgreSqlDefaultValue(DatabaseGateway toDatabase, ParameterTypeId parameterType, string fromDefaultValue)
		{
			return PostgreSqlExtensions.ConvertFromSqlServerDefaultValue(toDatabase, parameterType, fromDefaultValue);
		}

		private static string ConvertOracleToPostgreSqlDefaultValue(DatabaseGateway toDatabase, ParameterTypeId parameterType, string fromDefaultValue)
		{
			return PostgreSqlExtensions.ConvertFromOracleDefaultValue(toDatabase, parameterType, fromDefaultValue);
		}

		private static string ConvertPostgreSqlToSqlDefaultValue(DatabaseGateway toDatabase, ParameterTypeId parameterType, string fromDefaultValue)
		{
			return MsSqlExtensions.ConvertFromPostgreSqlDefaultValue(toDatabase, parameterType, fromDefaultValue);
		}

		private static string ConvertOracleToSqlDefaultValue(DatabaseGateway toDatabase, ParameterTypeId parameterType, string fromDefaultValue)
		{
			return MsSqlExtensions.ConvertFromOracleDefaultValue(toDatabase, parameterType, fromDefaultValue);
		}

		public static string GetVariableName(DatabaseServerType databaseServer, string variableName)
		{
			// Only SQL Server gets the '@' prefix: "x" becomes "@x"; other platforms get the name
			// back unchanged.
			return databaseServer == DatabaseServerType.SqlServer ? $"{SqlServerVariableSign}{variableName}" : variableName;
		}

		public static string GetTempTableName(DatabaseGateway database, string tempTableName, bool isGlobal = false, bool tableNameOnly = false)
		{
			var platform = database.DatabaseServer;

			var result = GetTableNameOnly(database.Schema, platform, tempTableName);
			if (platform == DatabaseServerType.SqlServer)
				result = new string(SqlServerTempTableSign, isGlobal ? 2 : 1) + result.TrimStart(SqlServerTempTableSign);

			// Unless only the bare name is requested, the name goes through Naming.GetTableName,
			// with the flag false only for Oracle.
			return tableNameOnly ? result : database.Naming.GetTableName(result, platform != DatabaseServerType.Oracle);

		}
		#endregion
	}
}
