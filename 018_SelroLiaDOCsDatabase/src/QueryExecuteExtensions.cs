using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Handy extension methods that replace several lines of boilerplate code when working with the result of a SQL <see cref="Query"/>.
	/// </summary>
	/// <remarks>
	/// It is recommended to use these methods only for small requests with small data that are not executed frequently.
	/// </remarks>
	public static class QueryExecuteExtensions
	{
		#region General methods

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns its result in a <see cref="List{T}"/>. Rows are read from <paramref name="column"/> in <paramref name="query"/>.
		/// </summary>
		/// <typeparam name="T">The type of column in the query results.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="column">The column index of the query results.</param>
		/// <param name="inSeparateSession">Whether the request should be executed outside any transaction and
		/// with transaction isolation level <see cref="IsolationLevel.ReadUncommitted"/> used to increase performance for long SELECT queries.
		/// This option should be disabled if the query causes INSERT, UPDATE, or DELETE operations.
		/// </param>
		/// <returns>
		/// <see cref="List{T}"/>.
		/// </returns>
		public static List<T> ExecuteList<T>(this Query query, int column = 0, bool inSeparateSession = false)
		{
			// The list keeps duplicates and row order; rows whose column is NULL are skipped, so
			// the count can be lower than the row count.
			List<T> result = new List<T>();

			query.InternalExecuteToCollection(result, column, inSeparateSession);

			return result;
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and makes one object of type T a row: T is created
		/// with <paramref name="constructorArguments"/>, then the property or field named
		/// memberNames[i] gets the value of column i (converted to its type; NULL leaves it unset).
		/// </summary>
		public static List<T> ExecuteList<T>(this Query query, string[] memberNames, object[] constructorArguments, bool inSeparateSession = false)
		{
			if (memberNames == null) throw new ArgumentNullException(nameof(memberNames));

			const BindingFlags memberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var type = typeof(T);
			var result = new List<T>();
			DatabaseSession session = null;
			try
			{
				if (inSeparateSession) session = new DatabaseSession(query.Database);
				using (DbDataReader reader = query.ExecuteReader())
				{
					if (memberNames.Length > reader.FieldCount)
						throw new IndexOutOfRangeException(
							$"{nameof(ExecuteList)}: {memberNames.Length} members, {nameof(DbDataReader.FieldCount)} = {reader.FieldCount}");

					while (reader.Read())
					{
						var item = (T)Activator.CreateInstance(type, memberFlags | BindingFlags.CreateInstance, null, constructorArguments ?? Array.Empty<object>(), null);
						for (int column = 0; column < memberNames.Length; column++)
						{
							if (reader.IsDBNull(column)) continue;

							object value = reader.GetValue(column);
							var property = type.GetProperty(memberNames[column], memberFlags);
							if (property != null)
							{
								property.SetValue(item, ConvertTo(value, property.PropertyType));
								continue;
							}

							var field = type.GetField(memberNames[column], memberFlags)
								?? throw new MissingMemberException(type.FullName, memberNames[column]);
							field.SetValue(item, ConvertTo(value, field.FieldType));
						}

						result.Add(item);
					}
				}
			}
			finally
			{
				session?.Dispose();
			}

			return result;
		}

		private static object ConvertTo(object value, Type type)
		{
			var target = Nullable.GetUnderlyingType(type) ?? type;
			return target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns its result in a <see cref="HashSet{T}"/>. Rows are read from <paramref name="column"/> in <paramref name="query"/>.
		/// </summary>
		/// <typeparam name="T">The type of column in the query results.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="column">The column index of the query results.</param>
		/// <param name="inSeparateSession">
		/// Whether the request should be executed outside any transaction and
		/// with transaction isolation level <see cref="IsolationLevel.ReadUncommitted"/> used to increase performance for long SELECT queries.
		/// This option should be disabled if the query causes INSERT, UPDATE, or DELETE operations.
		/// </param>
		/// <returns>
		/// <see cref="HashSet{T}"/>.
		/// </returns>
		public static HashSet<T> ExecuteHashSet<T>(this Query query, int column = 0, bool inSeparateSession = false)
		{
			// Duplicate values collapse into one element, so the set can be smaller than the
			// number of non-NULL rows.
			HashSet<T> result = new HashSet<T>();

			query.InternalExecuteToCollection(result, column, inSeparateSession);

			return result;
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns its result in a <see cref="ConcurrentHashSet{T}"/>.
		/// Rows are read from <paramref name="column"/> in <paramref name="query"/>.
		/// </summary>
		/// <typeparam name="T">The type of column in the query results.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="column">The column index of the query results.</param>
		/// <param name="inSeparateSession">Whether the request should be executed outside any transaction and
		/// with transaction isolation level <see cref="IsolationLevel.ReadUncommitted"/> used to increase performance for long SELECT queries.
		/// This option should be disabled if the query causes INSERT, UPDATE, or DELETE operations.
		/// </param>
		/// <returns>
		/// <see cref="ConcurrentHashSet{T}"/>.
		/// </returns>
		public static ConcurrentHashSet<T> ExecuteConcurrentHashSet<T>(this Query query, int column = 0, bool inSeparateSession = false)
		{
			// Rows are first gathered in a plain set and copied once at the end, so the concurrent
			// set is built from a finished collection rather than filled row by row.
			HashSet<T> result = new HashSet<T>();

			query.InternalExecuteToCollection(result, column, inSeparateSession);

			return new ConcurrentHashSet<T>(result);
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns the query result as a <see cref="T:System.Collections.Generic.List`1"/> of objects
		/// with reading of property values directly from <see cref="DbDataReader"/>.<br/>
		/// It is required that there must be an exact match between the source <see cref="T:System.Collections.Generic.List`1"/>'s element type properties and the result of the database query.<br/>
		/// For example, if <see cref="T:System.Collections.Generic.List`1"/> of type <c>Shortcut</c> is processed, the method should only have rows with columns such as: <code>ObjectID, Name, Author, CreationTime</code> ...
		/// </summary>
		/// <typeparam name="T">The type of object to be filled with values, the type must implement a default (public and parameterless) constructor.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="propertyNames">An array or list containing the names of the class properties that will map to the query result columns.</param>
		/// <param name="inSeparateSession">Whether the request should be executed outside any transaction and
		/// with transaction isolation level <see cref="IsolationLevel.ReadUncommitted"/> used to increase performance for long SELECT queries.
		/// This option should be disabled if the query causes INSERT, UPDATE, or DELETE operations.
		/// </param>
		/// <returns>List of objects.</returns>
		public static List<T> ExecuteTypedList<T>(
			this Query query,
			ICollection<string> propertyNames = null,
			bool inSeparateSession = false)
		{
			List<T> result = new List<T>();
			// With no names given, every public property of T is mapped in the order reflection
			// returns them, so the SELECT column order must match that order.
			if (propertyNames == null || propertyNames.Count == 0) propertyNames = GetTypePropertyNames<T>();

			// Property lookups are resolved once before reading, so a misspelt name fails before
			// the query is run.
			GetTypeDescription<T>(propertyNames, out Type type, out PropertyInfo[] propertiesInfo);

			DatabaseSession session = null;
			try
			{
				// The session is opened before the reader and disposed in the finally block, so it
				// also covers a query that throws.
				if (inSeparateSession) session = new DatabaseSession(query.Database);
				using (DbDataReader reader = query.ExecuteReader())
				{
					// Columns are matched by position, not by name: property i reads column i.
					// Extra trailing columns are ignored, too few throw.
					if (reader.FieldCount < propertyNames.Count)
					{
						throw new ArgumentOutOfRangeException("propertyNames", "reader.FieldCount < propertyNames.Count");
					}

					while (reader.Read())
					{
						// T needs a public parameterless constructor; one new instance is made for
						// every row.
						T item = (T)Activator.CreateInstance(type);
						ReadObjectProperties(reader, item, propertiesInfo, query.DatabaseServer);
						result.Add(item);
					}
				}
				return result;
			}
			finally
			{
				session?.Dispose();
			}
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns its result in a <see cref="Dictionary{TKey, TValue}"/>.<br/>
		/// Rows from <paramref name="columnKey"/> are used as keys, and <paramref name="columnValue"/> as values.<br/>
		/// </summary>
		/// <typeparam name="TKey">The type of column key that contains the dictionary keys.</typeparam>
		/// <typeparam name="TValue">The type of column value that contains the dictionary values.<br/>
		/// If <typeparamref name="TValue"/> is a collection, then all rows with this key will be added as elements to that collection--see the <see cref="IEnumerable{T}"/> interface.<br/>
		/// To add rows as elements to a collection, <typeparamref name="TValue"/> must be a type that implements the <see cref="IEnumerable{T}"/>, <see cref="IList"/>, or <see cref="IList{T}"/> interface.<br/>
		/// If <typeparamref name="TValue"/> is of type <see cref="object"/> or an array (T[]), <see cref="ArrayList"/> will be used as the collection type.<br/>
		/// </typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="columnKey">The index of the key column in the query results.</param>
		/// <param name="columnValue">The index of the value column in the query results.</param>
		/// <param name="ignoreNullKeys">Whether keys that are NULL should be ignored. If this parameter is <c>false</c>, an exception will be thrown.</param>
		/// <param name="inSeparateSession">
		/// Whether the request should be executed outside any transaction and
		/// with transaction isolation level <see cref="IsolationLevel.ReadUncommitted"/> used to increase performance for long SELECT queries.
		/// This option should be disabled if the query causes INSERT, UPDATE, or DELETE operations.
		/// </param>
		/// <exception cref="IndexOutOfRangeException">The query result has less columns than <paramref name="columnKey"/> or <paramref name="columnValue"/>.</exception>
		/// <exception cref="InvalidOperationException"><paramref name="columnKey"/> and <paramref name="columnValue"/> must be different.</exception>
		/// <exception cref="InvalidOperationException"><c>NULL</c> values were encountered in the key column.</exception>
		/// <returns>
		/// <see cref="Dictionary{TKey, TValue}"/>.
		/// </returns>
		public static Dictionary<TKey, TValue> ExecuteDictionary<TKey, TValue>(
			this Query query,
			int columnKey = 0,
			int columnValue = 1,
			bool ignoreNullKeys = true,
			bool inSeparateSession = false)
		{
			Dictionary<TKey, TValue> result = new Dictionary<TKey, TValue>();

			query.InternalExecuteToDictionary(result, columnKey, columnValue, ignoreNullKeys, inSeparateSession);

			return result;
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns its result in <see cref="IReadOnlyCollection{T}"/>. Rows are mapped from <see cref="DbDataReader"/> by <paramref name="selector"/>.
		/// </summary>
		/// <typeparam name="T">The type returned by the <paramref name="selector"/> function.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="selector">The mapping function to apply to each row in <see cref="DbDataReader"/>.</param>
		/// <param name="inSeparateSession">Whether the request should be executed outside any transaction and
		/// with transaction isolation level <see cref="IsolationLevel.ReadUncommitted"/> used to increase performance for long SELECT queries.
		/// This option should be disabled if the query causes INSERT, UPDATE, or DELETE operations.
		/// </param>
		/// <returns>
		/// <see cref="IReadOnlyCollection{T}"/>.
		/// </returns>
		public static IReadOnlyCollection<T> ExecuteReader<T>(this Query query, Func<DbDataReader, T> selector, bool inSeparateSession = false)
		{
			// Results are materialised in full before the reader closes, so the selector must not
			// keep the reader for later use.
			List<T> result = new List<T>();

			DatabaseSession session = null;
			try
			{
				if (inSeparateSession)
				{
					session = new DatabaseSession(query.Database);
				}

				using (var reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						// The selector runs once per row while the reader sits on that row.
						result.Add(selector(reader));
					}

					return result;
				}
			}
			finally
			{
				session?.Dispose();
			}
		}
		#endregion General methods

		#region Helper methods

		/// <summary>
		/// Used when no property names are given; a type with no public properties throws, since no
		/// column could be mapped.
		/// </summary>
		private static string[] GetTypePropertyNames<T>()
		{
			PropertyInfo[] propertiesArray = typeof(T).GetProperties();

			if (propertiesArray.Length == 0)
			{
				throw new ArgumentOutOfRangeException("Length", "Length == 0");
			}

			string[] propertyNamesArray = new string[propertiesArray.Length];

			for (int p = 0; p < propertiesArray.Length; p++)
			{
				propertyNamesArray[p] = propertiesArray[p].Name;
			}

			return propertyNamesArray;
		}

		/// <summary>
		/// The returned array keeps the enumeration order of propertyNames, which fixes the column
		/// index of each property.
		/// </summary>
		private static void GetTypeDescription<T>(
		ICollection<string> propertyNames,
		out Type type,
		out PropertyInfo[] propertiesInfo)
		{
			type = typeof(T);
			propertiesInfo = new PropertyInfo[propertyNames.Count];
			int i = 0;

			foreach (string propertyName in propertyNames)
			{
				propertiesInfo[i] = type.GetProperty(propertyName);

				if (propertiesInfo[i] == null)
				{
					// A name with no matching property throws, with that name given as the
					// parameter name.
					throw new ArgumentNullException(propertyName);
				}

				i++;
			}
		}

		/// <summary>
		/// The server type decides how a raw value is converted before it is assigned.
		/// </summary>
		[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
		private static void ReadObjectProperties<T>(DbDataReader reader,
			T item,
			PropertyInfo[] propertiesInfo,
			DatabaseServerType databaseServerType)
		{
			for (int propertyIndex = 0; propertyIndex < propertiesInfo.Length; propertyIndex++)
			{
				// Column index equals property index; a NULL column leaves the property at
				// whatever the constructor set.
				object value = reader.GetValue(propertyIndex);

				if (value != DBNull.Value)
				{
					PropertyInfo pi = propertiesInfo[propertyIndex];
					Type propertyType = pi.PropertyType;

					// Oracle returns numbers as decimal, so Oracle values are converted to the
					// property type first.
					if (databaseServerType == DatabaseServerType.Oracle)
					{
						value = ConvertOracleObjectValue(value, propertyType);
					}
					else if (propertyType.IsEnum)
					{
						// Other providers can return small integer columns boxed as int; a boxed
						// int cannot be unboxed as byte or sbyte, so it is narrowed first.
						Type underlyingType = Enum.GetUnderlyingType(propertyType);

						if (underlyingType == typeof(byte))
						{
							value = System.Convert.ToByte(value);
						}
						else if (underlyingType == typeof(sbyte))
						{
							value = System.Convert.ToSByte(value);
						}
					}

					// Booleans go through GetBooleanValue because columns often hold them as
					// numbers or text rather than as bool.
					if (propertyType == typeof(bool))
					{
						pi.SetValue(item, value.GetBooleanValue(false), null);
					}
					else
					{
						pi.SetValue(item, value, null);
					}
				}
			}
		}

		/// <summary>
		/// Maps an Oracle value onto the CLR type of the target. Types not listed are returned
		/// unchanged, and so are enums when the value is not a decimal.
		/// </summary>
		internal static object ConvertOracleObjectValue(object srcObject, Type propertyType)
		{
			object newValue = srcObject;

			if (propertyType == typeof(int) || propertyType == typeof(int?))
			{
				// The fallback 0 is used when the value cannot be converted to an int.
				newValue = srcObject.GetInt32Value(0);
			}
			else if (propertyType == typeof(long) || propertyType == typeof(long?))
			{
				newValue = srcObject.GetInt64Value(0L);
			}
			else if (propertyType == typeof(bool) || propertyType == typeof(bool?))
			{
				newValue = srcObject.GetBooleanValue(false);
			}
			else if (propertyType == typeof(Guid) || propertyType == typeof(Guid?))
			{
				newValue = srcObject.GetGuidValue(Guid.Empty);
			}
			else if (propertyType.IsEnum && srcObject is decimal)
			{
				if (propertyType.IsEquivalentTo(typeof(long)))
				{
					newValue = srcObject.GetInt64Value(0L);
				}
				else
				{
					newValue = srcObject.GetInt32Value(0);
				}
			}

			return newValue;
		}
		#endregion Helper methods

		#region Internal methods

		/// <summary>
		/// Shared by the list and set methods; NULL cells are skipped, and each other value is
		/// converted to T.
		/// </summary>
		internal static void InternalExecuteToCollection<T>(this Query query, ICollection<T> collection, int column = 0, bool inSeparateSession = false)
		{
			DatabaseSession session = null;
			try
			{
				if (inSeparateSession) session = new DatabaseSession(query.Database);
				using (DbDataReader reader = query.ExecuteReader())
				{
					// The column is checked once, after the reader opens, because the field count
					// is known only then.
					if (column >= reader.FieldCount || column < 0)
						throw new IndexOutOfRangeException(
						$"{nameof(InternalExecuteToCollection)}: {nameof(column)} = '{column}', {nameof(DbDataReader.FieldCount)} = {reader.FieldCount}");

					while (reader.Read())
					{
						if (!reader.IsDBNull(column)) collection.Add(reader.GetValue(column).Convert<T>());
					}
				}
			}
			finally
			{
				session?.Dispose();
			}
		}

		internal static void InternalExecuteToDictionary<TKey, TValue>(
			this Query query,
			IDictionary<TKey, TValue> collection,
			int columnKey = 0,
			int columnValue = 1,
			bool ignoreNullKeys = true,
			bool inSeparateSession = false)
		{
			// Key and value cannot be the same column; this is checked before any session or
			// reader is opened.
			if (columnKey == columnValue) throw new InvalidOperationException($"{nameof(InternalExecuteToDictionary)}: {nameof(columnKey)} = {nameof(columnValue)}");

			DatabaseSession session = null;
			try
			{
				if (inSeparateSession) session = new DatabaseSession(query.Database);
				using (DbDataReader reader = query.ExecuteReader())
				{
					if (columnKey >= reader.FieldCount || columnKey < 0) throw new IndexOutOfRangeException(
						$"{nameof(InternalExecuteToDictionary)}: {nameof(columnKey)} = '{columnKey}', {nameof(DbDataReader.FieldCount)} = {reader.FieldCount}");
					if (columnValue >= reader.FieldCount || columnValue < 0) throw new IndexOutOfRangeException(
						$"{nameof(InternalExecuteToDictionary)}: {nameof(columnValue)} = '{columnValue}', {nameof(DbDataReader.FieldCount)} = {reader.FieldCount}");

					var tValueType = typeof(TValue);
					// A collection-typed TValue collects every value of a key; otherwise a later
					// row with the same key overwrites the earlier value.
					var isGenericCollection = ValuesHelper.IsGenericCollection<TValue>();
					if (isGenericCollection)
					{
						ValuesHelper.GetGenericCollectionItemType<TValue>();
					}

					while (reader.Read())
					{
						if (!reader.IsDBNull(columnKey))
						{
							var key = reader.GetValue(columnKey).Convert<TKey>();
							// A NULL value cell is passed on as DBNull.Value rather than being
							// skipped.
							var value = !reader.IsDBNull(columnValue) ? reader.GetValue(columnValue) : DBNull.Value;
							if (isGenericCollection)
							{
								ValuesHelper.AddToGenericCollection(
									collection.GetOrAdd(key, () => (TValue)ValuesHelper.CreateGenericCollection(tValueType, 16)),
									value
								);
							}
							else
							{
								collection[key] = value.Convert<TValue>();
							}
						}
						else if (!ignoreNullKeys) throw new InvalidOperationException($"{nameof(InternalExecuteToDictionary)}: key is NULL");
					}
				}
			}
			finally
			{
				session?.Dispose();
			}
		}
		#endregion Internal methods
	}
}
