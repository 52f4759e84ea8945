/*
 * Writes table and column names for SQL text using one opening and closing character pair and an
 * optional fixed schema; each subclass fixes the pair and the schema. Incoming names may be bare,
 * already bracketed or quoted, or dotted with a schema. Unescape strips one outer pair and
 * LastPart extracts the final segment. Results are kept per input string in three concurrent
 * caches, and ClearCache empties each cache once it reaches MaxItemsInCache. GetName and
 * GetNameWithSchema return names that start with '@' unchanged.
 */
using System;
using System.Collections.Concurrent;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.SqlMapper.Namings
{
	/// <summary>
	/// Имена в скобках [name] или кавычках "name", с необязательной схемой (schema.name).
	/// Имена, уже заключенные в скобки или кавычки, переводятся в свой вид; имена на '@' (переменные)
	/// не меняются.
	/// </summary>
	internal abstract class BracketsNaming : Naming
	{
		/// <summary>
		/// A bare name that contains any of these characters, such as "a[b", is rejected by
		/// Unescape.
		/// </summary>
		private static readonly char[] _bracketSymbols = { '[', ']', '"' };

		private readonly char _open;
		private readonly char _close;
		private readonly string _schema;
		/// <summary>
		/// The arguments are a concurrency level of 4 and an initial capacity. The caches only
		/// shrink when ClearCache is called.
		/// </summary>
		private readonly ConcurrentDictionary<string, string> _nameCache = new ConcurrentDictionary<string, string>(4, 1024);
		private readonly ConcurrentDictionary<string, string> _nameWithSchemaCache = new ConcurrentDictionary<string, string>(4, 1024);
		private readonly ConcurrentDictionary<string, string> _clearNameCache = new ConcurrentDictionary<string, string>(4, 128);

		/// <param name="schema">Схема без экранирования; null - имена без схемы.</param>
		protected BracketsNaming(char open, char close, string schema)
		{
			_open = open;
			_close = close;
			// The schema is normalised once. With square brackets, "dbo" and "[dbo]" both become
			// "[dbo]"; with quotes, "[dbo]" becomes "\"dbo\"".
			_schema = string.IsNullOrWhiteSpace(schema) ? null : Escape(Unescape(schema));
		}

		private string Escape(string clearName) => _open + clearName + _close;

		private static string Unescape(string name)
		{
			// Removes only one outer pair: "[Name]" and "\"Name\"" both give "Name", while "Na]me"
			// throws InvalidOperationException.
			if (name.Length >= 2 && ((name[0] == '[' && name[name.Length - 1] == ']') || (name[0] == '"' && name[name.Length - 1] == '"')))
				return name.Substring(1, name.Length - 2);
			if (name.IndexOfAny(_bracketSymbols) >= 0)
				throw new InvalidOperationException(name);
			return name;
		}

		/// <summary>
		/// Последняя часть составного имени ("[a].[b]" - "b").
		/// </summary>
		private static string LastPart(string name)
		{
			if (name.IndexOfAny(_bracketSymbols) == -1)
			{
				// A plain dotted name keeps its last segment: "dbo.Users" gives "Users".
				int dot = name.LastIndexOf('.');
				return dot >= 0 ? name.Substring(dot + 1) : name;
			}

			char close = name[name.Length - 1];
			char open = close == ']' ? '[' : close == '"' ? '"' : throw new InvalidOperationException(name);
			// The search starts one character before the end so it does not find the closing
			// character itself, which matters when the open and close characters are the same. For
			// "\"s\".\"t\"" (length 7), the search from index 5 finds index 4 and the result is
			// "t". A name like "[a].b" throws, because its last character is not a closing one.
			int start = name.LastIndexOf(open, name.Length - 2);
			if (start < 0)
				throw new InvalidOperationException(name);
			return name.Substring(start + 1, name.Length - start - 2);
		}

		public sealed override string GetName(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			// If the factory throws, nothing is stored, so an empty name throws on every call.
			// Under concurrency the factory may run twice for the same name, and both runs give
			// the same result.
			return _nameCache.GetOrAdd(name, n =>
			{
				if (n.Length == 0)
					throw new ArgumentException("Empty name");
				if (n[0] == '@')
					return n;
				return Escape(Unescape(n));
			});
		}

		public sealed override string GetName<TEnum>(TEnum name) => GetName(name.EnumToString());

		public sealed override string GetNameWithSchema(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			return _nameWithSchemaCache.GetOrAdd(name, n =>
			{
				if (n.Length == 0)
					throw new ArgumentException("Empty name");
				if (n[0] == '@')
					return n;

				// Any schema in the input is dropped and this instance's schema is used instead.
				// "[other].[T]" gives "[dbo].[T]" with DboSquareBracketsNaming and "[T]" with
				// SquareBracketsNaming.
				var escaped = Escape(LastPart(n));
				return _schema == null ? escaped : _schema + "." + escaped;
			});
		}

		public sealed override string GetNameWithSchema<TEnum>(TEnum name) => GetNameWithSchema(name.EnumToString());

		public sealed override string GetClearName(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			return _clearNameCache.GetOrAdd(name, n =>
			{
				// There is no '@' exception here, but "@p" comes back unchanged anyway because it
				// has no dot or bracket. "[]" yields an empty segment and throws
				// ArgumentException.
				var clear = LastPart(n);
				if (clear.Length == 0)
					throw new ArgumentException("Empty name");
				return clear;
			});
		}

		internal sealed override string StrictEscapedTrim(string name)
		{
			// Hyphens are replaced before trimming, so "[my-table]" gives "my_table". A bare
			// dotted name such as "a.b" is kept whole, because only names with brackets or quotes
			// are trimmed.
			name = name.Replace("-", "_");
			return name.IndexOfAny(_bracketSymbols) == -1 ? name : LastPart(name);
		}

		internal sealed override void ClearCache()
		{
			// Each cache is cleared on its own, only once it has reached the limit. Later lookups
			// rebuild their entries, so clearing changes no results.
			if (_nameCache.Count >= MaxItemsInCache)
				_nameCache.Clear();
			if (_nameWithSchemaCache.Count >= MaxItemsInCache)
				_nameWithSchemaCache.Clear();
			if (_clearNameCache.Count >= MaxItemsInCache)
				_clearNameCache.Clear();
		}
	}

	/// <summary>
	/// [name] без схемы (SQLite, OLE DB).
	/// </summary>
	internal sealed class SquareBracketsNaming : BracketsNaming
	{
		public static SquareBracketsNaming Instance { get; } = new SquareBracketsNaming();

		private SquareBracketsNaming() : base('[', ']', null) { }
	}

	/// <summary>
	/// [dbo].[name] (SQL Server, схема по умолчанию).
	/// </summary>
	internal sealed class DboSquareBracketsNaming : BracketsNaming
	{
		public static DboSquareBracketsNaming Instance { get; } = new DboSquareBracketsNaming();

		private DboSquareBracketsNaming() : base('[', ']', "dbo") { }
	}

	/// <summary>
	/// [schema].[name] (SQL Server, заданная схема).
	/// </summary>
	internal sealed class NamedSquareBracketsNaming : BracketsNaming
	{
		/// <summary>
		/// A null schema throws here. A blank schema still reaches the base constructor, which
		/// treats it as no schema, so names come out unqualified.
		/// </summary>
		public NamedSquareBracketsNaming(string schema) : base('[', ']', schema ?? throw new ArgumentNullException(nameof(schema))) { }
	}

	/// <summary>
	/// "name" без схемы (FoxPro через OLE DB).
	/// </summary>
	internal sealed class QuotesBracketsNaming : BracketsNaming
	{
		public static QuotesBracketsNaming Instance { get; } = new QuotesBracketsNaming();

		private QuotesBracketsNaming() : base('"', '"', null) { }
	}

	/// <summary>
	/// "name" без схемы: PostgreSQL со схемой по умолчанию (путь поиска), когда схема не задана или "dbo".
	/// </summary>
	internal sealed class DboQuotesBracketsNaming : BracketsNaming
	{
		public static DboQuotesBracketsNaming Instance { get; } = new DboQuotesBracketsNaming();

		private DboQuotesBracketsNaming() : base('"', '"', null) { }
	}
}
