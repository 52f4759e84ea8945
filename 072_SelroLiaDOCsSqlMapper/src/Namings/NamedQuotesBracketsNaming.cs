/*
 * Turns identifiers into double-quoted SQL names, optionally prefixed with a fixed schema, and
 * strips that quoting back off. It accepts plain names, bracketed [name] forms and already
 * double-quoted forms, and throws InvalidOperationException for other mixes of brackets and
 * quotes. String results are memoized per raw input in concurrent dictionaries that ClearCache
 * empties once they grow too large, while enum names are built once per enum type. The constructor
 * passes the schema through GetName, so the schema is quoted the same way as any other name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.SqlMapper.Namings
{
	internal sealed class NamedQuotesBracketsNaming : Naming
	{
		/// <summary>
		/// Запрещённые для имен символы.
		/// </summary>
		private static readonly char[] _bracketSymbols = { '[', ']', '"' };

		private readonly string _schema;

		/// <summary>
		/// Keyed by the raw input string, so differently written inputs that give the same result
		/// each get their own entry.
		/// </summary>
		private readonly ConcurrentDictionary<string, string> _nameWithSchemaCache = new ConcurrentDictionary<string, string>(4, 1024);

		private readonly ConcurrentDictionary<string, string> _nameCache = new ConcurrentDictionary<string, string>(4, 1024);

		private readonly ConcurrentDictionary<string, string> _clearNameCache = new ConcurrentDictionary<string, string>(4, 128);

		/// <summary>
		/// Holds one EnumNamesWithSchema&lt;T&gt; per enum type, stored as object and cast back in
		/// GetNameWithSchema&lt;TEnum&gt;; it lives per instance because each map bakes in this
		/// instance's schema.
		/// </summary>
		private readonly ConcurrentDictionary<Type, object> _namesWithSchema = new ConcurrentDictionary<Type, object>();

		public NamedQuotesBracketsNaming(string schema)
		{
			if (string.IsNullOrWhiteSpace(schema))
				throw new ArgumentNullException(nameof(schema));

			_schema = GetName(schema);
		}

		public sealed override string GetNameWithSchema(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			return _nameWithSchemaCache.GetOrAdd(name, n =>
			{
				if (n.Length == 0)
					throw new ArgumentException("Empty name");

				// Names starting with '@' are returned unchanged and get no schema.
				if (n[0] == '@')
					return n;

				if (n.IndexOfAny(_bracketSymbols) == -1)
					return _schema + ".\"" + n + '"';

				int i;
				// For "dbo.[Users]" (length 11) the '[' is at 4, so Substring(5, 5) yields "Users"
				// and the result is the schema plus ".\"Users\"". Any prefix before the last
				// bracket is replaced by this instance's schema.
				if (n[n.Length - 1] == ']')
				{
					i = n.LastIndexOf('[');
					if (i == -1)
						throw new InvalidOperationException(n);

					n = n.Substring(i + 1, n.Length - i - 2); // i + 1 - first letter; n.Length - i - 2 = (n.Length - 1) - (i + 1)
					return _schema + ".\"" + n + '"';
				}

				if (n[n.Length - 1] != '"')
					throw new InvalidOperationException(n);

				// For "\"s\".\"T\"" (length 7) the scan from index 5 finds the quote at 4, so
				// Substring(5, 1) yields "T"; the original "s" prefix is dropped.
				i = -1;
				for (int j = n.Length - 2; j >= 0; j--) // -2: отступаем от возможных кавычек в конце
				{
					if (n[j] == '"')
					{
						i = j;
						break;
					}
				}

				if (i == -1)
					throw new InvalidOperationException(n);

				n = n.Substring(i + 1, n.Length - i - 2); // i + 1 - first letter; n.Length - i - 2 = (n.Length - 1) - (i + 1)
				return _schema + ".\"" + n + '"';
			});
		}

		public sealed override string GetNameWithSchema<TEnum>(TEnum name)
		{
			return ((EnumNamesWithSchema<TEnum>)_namesWithSchema.GetOrAdd(typeof(TEnum),
				t => new EnumNamesWithSchema<TEnum>(_schema))).Get(name);
		}

		private sealed class EnumNamesWithSchema<T>
			where T : Enum
		{
			private readonly Dictionary<T, string> _map;

			public EnumNamesWithSchema(string schema)
			{
				var values = (T[])Enum.GetValues(typeof(T));
				_map = new Dictionary<T, string>(values.Length);
				foreach (var value in values)
					_map[value] = schema + ".\"" + value.EnumToString() + '"';
			}

			public string Get(T name)
			{
				return _map[name];
			}
		}

		public sealed override string GetName(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			return _nameCache.GetOrAdd(name, n =>
			{
				if (n.Length == 0)
					throw new ArgumentException("Empty name");

				if (n.IndexOfAny(_bracketSymbols) == -1)
					return '"' + n + '"';

				if (n[0] == '[')
				{
					if (n[n.Length - 1] != ']')
						throw new InvalidOperationException(n);

					n = n.Substring(1, n.Length - 2);

					return '"' + n + '"';
				}

				// A name that is already double-quoted is returned as is; stray brackets or quotes
				// elsewhere make it throw.
				if (n[0] != '"' || n[n.Length - 1] != '"')
					throw new InvalidOperationException(n);

				return n;
			});
		}

		/// <summary>
		/// Does not depend on a schema, so its map is built once per enum type in the static
		/// constructor and shared by all instances; Get throws KeyNotFoundException for values not
		/// declared in the enum.
		/// </summary>
		private static class EnumNames<T>
			where T : Enum
		{
			private static readonly Dictionary<T, string> _map;

			static EnumNames()
			{
				var values = (T[])Enum.GetValues(typeof(T));
				_map = new Dictionary<T, string>(values.Length);
				foreach (var value in values)
					_map[value] = '"' + value.EnumToString() + '"';
			}

			public static string Get(T name)
			{
				return _map[name];
			}
		}

		public sealed override string GetName<TEnum>(TEnum name)
		{
			return EnumNames<TEnum>.Get(name);
		}

		public sealed override string GetClearName(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			return _clearNameCache.GetOrAdd(name, n =>
			{
				// Everything up to the first dot is dropped, so "dbo.[Users]" becomes "[Users]"
				// and then "Users", while "a.b.c" keeps "b.c".
				var i = n.IndexOf('.');
				if (i > -1)
					n = n.Substring(i + 1);

				if (n.Length == 0)
					throw new ArgumentException("Empty name");

				if (n.IndexOfAny(_bracketSymbols) == -1)
					return n;

				if (n[0] == '[')
				{
					if (n[n.Length - 1] != ']')
						throw new InvalidOperationException(n);

					return n.Substring(1, n.Length - 2);
				}

				if (n[0] != '"' || n[n.Length - 1] != '"')
					throw new InvalidOperationException(n);

				return n.Substring(1, n.Length - 2);
			});
		}

		/// <summary>
		/// Hyphens become underscores and the text inside the last brackets is kept: "[my-col]"
		/// gives "my_col", and a name without brackets is returned after the replacement only.
		/// </summary>
		internal sealed override string StrictEscapedTrim(string name)
		{
			name = name.Replace("-", "_");

			var i = name.LastIndexOf('[');
			if (i == -1)
				i = 0;
			var j = name.LastIndexOf(']');
			if (i == 0 && j == -1)
				return name;

			if (j == -1)
				j = name.Length - 1;

			return name.Substring(i + 1, j - i - 1);
		}

		/// <summary>
		/// Each cache is emptied on its own, only once it holds at least MaxItemsInCache entries;
		/// the enum maps are never cleared.
		/// </summary>
		internal sealed override void ClearCache()
		{
			if (_nameCache.Count >= MaxItemsInCache)
				_nameCache.Clear();
			if (_nameWithSchemaCache.Count >= MaxItemsInCache)
				_nameWithSchemaCache.Clear();
			if (_clearNameCache.Count >= MaxItemsInCache)
				_clearNameCache.Clear();
		}
	}
}
