using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Handy extension methods that replace several lines of boilerplate code when working with the result of a SQL <see cref="Query"/>.
	/// </summary>
	/// <remarks>
	/// It is recommended to use these methods only for small requests with small data that are not executed frequently.
	/// </remarks>
	public static class QueryExecuteTuplesExtensions
	{
		#region Get methods (single query)

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns the tuple of first query result.
		/// </summary>
		/// <typeparam name="T1">The type of column 1 in the query results.</typeparam>
		/// <typeparam name="T2">The type of column 2 in the query results.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="inSeparateSession">Whether the request should be executed outside any transaction and
		/// with transaction isolation level <see cref="IsolationLevel.ReadUncommitted"/> used to increase performance for long SELECT queries.
		/// This option should be disabled if the query causes INSERT, UPDATE, or DELETE operations.
		/// </param>
		/// <param name="column1">The column 1 index of the query results.</param>
		/// <param name="column2">The column 2 index of the query results.</param>
		/// <param name="defaultItem1">The value that will be returned if rows cannot be read from column 1.</param>
		/// <param name="defaultItem2">The value that will be returned if rows cannot be read from column 2.</param>
		public static (T1, T2) ExecuteTuple<T1, T2>(this Query query, bool inSeparateSession = false,
			int column1 = 0, int column2 = 1,
			T1 defaultItem1 = default, T2 defaultItem2 = default)
		{
			// Only this overload takes inSeparateSession. With no rows the default pair is
			// returned, so [0] always exists.
			return ExecuteListTupleCore(query, inSeparateSession, column1, column2, defaultItem1, defaultItem2, true)[0];
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns the tuple of first query result.
		/// </summary>
		/// <typeparam name="T1">The type of column 1 in the query results.</typeparam>
		/// <typeparam name="T2">The type of column 2 in the query results.</typeparam>
		/// <typeparam name="T3">The type of column 3 in the query results.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="column1">The column 1 index of the query results.</param>
		/// <param name="column2">The column 2 index of the query results.</param>
		/// <param name="column3">The column 3 index of the query results.</param>
		/// <param name="defaultItem1">The value that will be returned if rows cannot be read from column 1.</param>
		/// <param name="defaultItem2">The value that will be returned if rows cannot be read from column 2.</param>
		/// <param name="defaultItem3">The value that will be returned if rows cannot be read from column 3.</param>
		public static (T1, T2, T3) ExecuteTuple<T1, T2, T3>(this Query query,
			int column1 = 0, int column2 = 1, int column3 = 2,
			T1 defaultItem1 = default, T2 defaultItem2 = default, T3 defaultItem3 = default)
		{
			// These overloads read only the first row; if there is none, all defaults are
			// returned.
			using (DbDataReader reader = query.ExecuteReader())
			{
				DatabaseServerType databaseServerType = query.Database.DatabaseServer;
				// Each column index is checked against FieldCount in ReadValue, so a missing
				// column yields its default instead of throwing.
				return reader.Read() ?
					(ReadValue(reader, databaseServerType, column1, defaultItem1),
					ReadValue(reader, databaseServerType, column2, defaultItem2),
					ReadValue(reader, databaseServerType, column3, defaultItem3))
					: (defaultItem1, defaultItem2, defaultItem3);
			}
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns the tuple of first query result.
		/// </summary>
		/// <typeparam name="T1">The type of column 1 in the query results.</typeparam>
		/// <typeparam name="T2">The type of column 2 in the query results.</typeparam>
		/// <typeparam name="T3">The type of column 3 in the query results.</typeparam>
		/// <typeparam name="T4">The type of column 4 in the query results.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="column1">The column 1 index of the query results.</param>
		/// <param name="column2">The column 2 index of the query results.</param>
		/// <param name="column3">The column 3 index of the query results.</param>
		/// <param name="column4">The column 4 index of the query results.</param>
		/// <param name="defaultItem1">The value that will be returned if rows cannot be read from column 1.</param>
		/// <param name="defaultItem2">The value that will be returned if rows cannot be read from column 2.</param>
		/// <param name="defaultItem3">The value that will be returned if rows cannot be read from column 3.</param>
		/// <param name="defaultItem4">The value that will be returned if rows cannot be read from column 4.</param>
		public static (T1, T2, T3, T4) ExecuteTuple<T1, T2, T3, T4>(this Query query,
			int column1 = 0, int column2 = 1, int column3 = 2, int column4 = 3,
			T1 defaultItem1 = default, T2 defaultItem2 = default, T3 defaultItem3 = default, T4 defaultItem4 = default)
		{
			using (DbDataReader reader = query.ExecuteReader())
			{
				DatabaseServerType databaseServerType = query.Database.DatabaseServer;
				// If there are no rows, every field is its default; missing columns and NULL cells
				// also fall back to their own default.
				return reader.Read() ?
					(ReadValue(reader, databaseServerType, column1, defaultItem1),
					ReadValue(reader, databaseServerType, column2, defaultItem2),
					ReadValue(reader, databaseServerType, column3, defaultItem3),
					ReadValue(reader, databaseServerType, column4, defaultItem4))
					: (defaultItem1, defaultItem2, defaultItem3, defaultItem4);
			}
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns the tuple of first query result.
		/// </summary>
		/// <typeparam name="T1">The type of column 1 in the query results.</typeparam>
		/// <typeparam name="T2">The type of column 2 in the query results.</typeparam>
		/// <typeparam name="T3">The type of column 3 in the query results.</typeparam>
		/// <typeparam name="T4">The type of column 4 in the query results.</typeparam>
		/// <typeparam name="T5">The type of column 5 in the query results.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="column1">The column 1 index of the query results.</param>
		/// <param name="column2">The column 2 index of the query results.</param>
		/// <param name="column3">The column 3 index of the query results.</param>
		/// <param name="column4">The column 4 index of the query results.</param>
		/// <param name="column5">The column 5 index of the query results.</param>
		/// <param name="defaultItem1">The value that will be returned if rows cannot be read from column 1.</param>
		/// <param name="defaultItem2">The value that will be returned if rows cannot be read from column 2.</param>
		/// <param name="defaultItem3">The value that will be returned if rows cannot be read from column 3.</param>
		/// <param name="defaultItem4">The value that will be returned if rows cannot be read from column 4.</param>
		/// <param name="defaultItem5">The value that will be returned if rows cannot be read from column 5.</param>
		public static (T1, T2, T3, T4, T5) ExecuteTuple<T1, T2, T3, T4, T5>(this Query query,
			int column1 = 0, int column2 = 1, int column3 = 2, int column4 = 3, int column5 = 4,
			T1 defaultItem1 = default, T2 defaultItem2 = default, T3 defaultItem3 = default, T4 defaultItem4 = default, T5 defaultItem5 = default)
		{
			using (DbDataReader reader = query.ExecuteReader())
			{
				DatabaseServerType databaseServerType = query.Database.DatabaseServer;
				// Columns are read in argument order from the same current row.
				return reader.Read() ?
					(ReadValue(reader, databaseServerType, column1, defaultItem1),
						ReadValue(reader, databaseServerType, column2, defaultItem2),
						ReadValue(reader, databaseServerType, column3, defaultItem3),
						ReadValue(reader, databaseServerType, column4, defaultItem4),
						ReadValue(reader, databaseServerType, column5, defaultItem5))
					: (defaultItem1, defaultItem2, defaultItem3, defaultItem4, defaultItem5);
			}
		}
		#endregion Get methods (single query)

		#region GetList methods (single query)

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns its result in a <see cref="List{ValueTuple{T1, T2}}"/>.<br/>
		/// </summary>
		/// <typeparam name="T1">The type of column 1 in the query results.</typeparam>
		/// <typeparam name="T2">The type of column 2 in the query results.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="inSeparateSession">Whether the request should be executed outside any transaction and
		/// with transaction isolation level <see cref="IsolationLevel.ReadUncommitted"/> used to increase performance for long SELECT queries.
		/// This option should be disabled if the query causes INSERT, UPDATE, or DELETE operations.
		/// </param>
		/// <param name="column1">The column 1 index of the query results.</param>
		/// <param name="column2">The column 2 index of the query results.</param>
		/// <param name="defaultItem1">The value that will be returned if rows cannot be read from column 1.</param>
		/// <param name="defaultItem2">The value that will be returned if rows cannot be read from column 2.</param>
		/// <exception cref="IndexOutOfRangeException">The query result has less columns than <paramref name="column1"/> or <paramref name="column2"/>.</exception>
		/// <returns>
		/// <see cref="List{ValueTuple{T1, T2}}"/>.
		/// </returns>
		public static List<(T1, T2)> ExecuteListTuple<T1, T2>(
			this Query query,
			bool inSeparateSession = false,
			int column1 = 0, int column2 = 1,
			T1 defaultItem1 = default, T2 defaultItem2 = default)
		{
			// Returns every row; for a result with no rows the list is empty.
			return ExecuteListTupleCore(query, inSeparateSession, column1, column2, defaultItem1, defaultItem2, false);
		}

		/// <summary>
		/// Core of the two-column tuple methods. When single is true it stops after the first row,
		/// and it never returns an empty list.
		/// </summary>
		private static List<(T1, T2)> ExecuteListTupleCore<T1, T2>(
			this Query query,
			bool inSeparateSession = false,
			int column1 = 0, int column2 = 1,
			T1 defaultItem1 = default, T2 defaultItem2 = default,
			bool single = false)
		{
			if (query == null)
			{
				throw new ArgumentNullException(nameof(query));
			}

			DatabaseSession session = null;
			DatabaseGateway database = query.Database;
			// The server type is read once, before the loop, and passed to each value read.
			DatabaseServerType databaseServerType = database.DatabaseServer;

			try
			{
				if (inSeparateSession)
				{
					// Unlike the other helpers, this session is made by database.CreateSession
					// with an unspecified isolation level and an immediate connection.
					session = database.CreateSession(isolationLevel: IsolationLevel.Unspecified);
				}

				// The capacity is only a hint: 1 row for single mode, 100 otherwise.
				var result = new List<(T1, T2)>(single ? 1 : 100);
				using (DbDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add((ReadValue(reader, databaseServerType, column1, defaultItem1),
							ReadValue(reader, databaseServerType, column2, defaultItem2)));

						if (single)
						{
							// Returning from inside the using block still disposes the reader and,
							// through the finally block, the session.
							return result;
						}
					}

					// Single mode on an empty result returns one default tuple, so the caller's
					// [0] index is in range.
					return single
						? new List<(T1, T2)>(1) { (defaultItem1, defaultItem2) }
						: result;
				}
			}
			finally
			{
				session?.Dispose();
			}
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns its result in a <see cref="List{ValueTuple{T1, T2, T3}}"/>.<br/>
		/// </summary>
		/// <typeparam name="T1">The type of column 1 in the query results.</typeparam>
		/// <typeparam name="T2">The type of column 2 in the query results.</typeparam>
		/// <typeparam name="T3">The type of column 3 in the query results.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="column1">The column 1 index of the query results.</param>
		/// <param name="column2">The column 2 index of the query results.</param>
		/// <param name="column3">The column 3 index of the query results.</param>
		/// <param name="defaultItem1">The value that will be returned if rows cannot be read from column 1.</param>
		/// <param name="defaultItem2">The value that will be returned if rows cannot be read from column 2.</param>
		/// <param name="defaultItem3">The value that will be returned if rows cannot be read from column 3.</param>
		/// <exception cref="IndexOutOfRangeException">The query result has less columns than <paramref name="column1"/> or <paramref name="column2"/>.</exception>
		/// <returns>
		/// <see cref="List{ValueTuple{T1, T2, T3}}"/>.
		/// </returns>
		public static List<(T1, T2, T3)> ExecuteListTuple<T1, T2, T3>(
			this Query query,
			int column1 = 0, int column2 = 1, int column3 = 2,
			T1 defaultItem1 = default, T2 defaultItem2 = default, T3 defaultItem3 = default)
		{
			// These overloads take no session option and run in the caller's current context.
			var result = new List<(T1, T2, T3)>();
			var databaseServerType = query.Database.DatabaseServer;

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					result.Add((ReadValue(reader, databaseServerType, column1, defaultItem1),
						ReadValue(reader, databaseServerType, column2, defaultItem2),
						ReadValue(reader, databaseServerType, column3, defaultItem3)));
				}

				return result;
			}
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns its result in a <see cref="List{ValueTuple{T1, T2, T3, T4}}"/>.<br/>
		/// </summary>
		/// <typeparam name="T1">The type of column 1 in the query results.</typeparam>
		/// <typeparam name="T2">The type of column 2 in the query results.</typeparam>
		/// <typeparam name="T3">The type of column 3 in the query results.</typeparam>
		/// <typeparam name="T4">The type of column 4 in the query results.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="column1">The column 1 index of the query results.</param>
		/// <param name="column2">The column 2 index of the query results.</param>
		/// <param name="column3">The column 3 index of the query results.</param>
		/// <param name="column4">The column 4 index of the query results.</param>
		/// <param name="defaultItem1">The value that will be returned if rows cannot be read from column 1.</param>
		/// <param name="defaultItem2">The value that will be returned if rows cannot be read from column 2.</param>
		/// <param name="defaultItem3">The value that will be returned if rows cannot be read from column 3.</param>
		/// <param name="defaultItem4">The value that will be returned if rows cannot be read from column 4.</param>
		/// <exception cref="IndexOutOfRangeException">The query result has less columns than <paramref name="column1"/> or <paramref name="column2"/>.</exception>
		/// <returns>
		/// <see cref="List{ValueTuple{T1, T2, T3, T4}}"/>.
		/// </returns>
		public static List<(T1, T2, T3, T4)> ExecuteListTuple<T1, T2, T3, T4>(
			this Query query,
			int column1 = 0, int column2 = 1, int column3 = 2, int column4 = 3,
			T1 defaultItem1 = default, T2 defaultItem2 = default, T3 defaultItem3 = default, T4 defaultItem4 = default)
		{
			// Rows are added in reader order; columns outside the result give their defaults
			// rather than throwing.
			var result = new List<(T1, T2, T3, T4)>();
			var databaseServerType = query.Database.DatabaseServer;

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					result.Add((ReadValue(reader, databaseServerType, column1, defaultItem1),
						ReadValue(reader, databaseServerType, column2, defaultItem2),
						ReadValue(reader, databaseServerType, column3, defaultItem3),
						ReadValue(reader, databaseServerType, column4, defaultItem4)));
				}

				return result;
			}
		}

		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns its result in a <see cref="List{ValueTuple{T1, T2, T3, T4, T5}}"/>.<br/>
		/// </summary>
		/// <typeparam name="T1">The type of column 1 in the query results.</typeparam>
		/// <typeparam name="T2">The type of column 2 in the query results.</typeparam>
		/// <typeparam name="T3">The type of column 3 in the query results.</typeparam>
		/// <typeparam name="T4">The type of column 4 in the query results.</typeparam>
		/// <typeparam name="T5">The type of column 5 in the query results.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="column1">The column 1 index of the query results.</param>
		/// <param name="column2">The column 2 index of the query results.</param>
		/// <param name="column3">The column 3 index of the query results.</param>
		/// <param name="column4">The column 4 index of the query results.</param>
		/// <param name="column5">The column 5 index of the query results.</param>
		/// <param name="defaultItem1">The value that will be returned if rows cannot be read from column 1.</param>
		/// <param name="defaultItem2">The value that will be returned if rows cannot be read from column 2.</param>
		/// <param name="defaultItem3">The value that will be returned if rows cannot be read from column 3.</param>
		/// <param name="defaultItem4">The value that will be returned if rows cannot be read from column 4.</param>
		/// <param name="defaultItem5">The value that will be returned if rows cannot be read from column 5.</param>
		/// <exception cref="IndexOutOfRangeException">The query result has less columns than <paramref name="column1"/> or <paramref name="column2"/>.</exception>
		public static List<(T1, T2, T3, T4, T5)> ExecuteListTuple<T1, T2, T3, T4, T5>(
			this Query query,
			int column1 = 0, int column2 = 1, int column3 = 2, int column4 = 3, int column5 = 4,
			T1 defaultItem1 = default, T2 defaultItem2 = default, T3 defaultItem3 = default, T4 defaultItem4 = default, T5 defaultItem5 = default)
		{
			// As with the other list overloads, NULL cells and missing columns become the matching
			// default value.
			var result = new List<(T1, T2, T3, T4, T5)>();
			var databaseServerType = query.Database.DatabaseServer;

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					result.Add((ReadValue(reader, databaseServerType, column1, defaultItem1),
						ReadValue(reader, databaseServerType, column2, defaultItem2),
						ReadValue(reader, databaseServerType, column3, defaultItem3),
						ReadValue(reader, databaseServerType, column4, defaultItem4),
						ReadValue(reader, databaseServerType, column5, defaultItem5)));
				}

				return result;
			}
		}
		#endregion GetList methods (single query)

		#region Internal methods

		/// <summary>
		/// Only indices at or above FieldCount fall back to the default; a negative index goes to
		/// GetValue unchecked.
		/// </summary>
		private static T ReadValue<T>(DbDataReader reader, DatabaseServerType databaseServerType, int columnIndex, T defaultValue = default)
		{
			if (columnIndex >= reader.FieldCount)
			{
				return defaultValue;
			}

			object value = reader.GetValue(columnIndex);

			if (value == DBNull.Value)
			{
				return defaultValue;
			}

			Type propertyType = typeof(T);
			// Conversion follows the same rules as ReadObjectProperties, so tuples and typed
			// objects read values alike.
			if (databaseServerType == DatabaseServerType.Oracle)
			{
				value = QueryExecuteExtensions.ConvertOracleObjectValue(value, propertyType);
			}
			else if (propertyType.IsEnum)
			{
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

			// A direct cast with no conversion: a mismatch between the column's CLR type and T
			// throws InvalidCastException.
			return (T)value;
		}
		#endregion Internal methods
	}
}
