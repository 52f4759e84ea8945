/*
 * Adds typed results to an insert. Get and GetAsync build the SQL and its context, run it through
 * Database, and turn each returned row into a TResult with ResultDataReader. The reader uses the
 * read actions registered here and the current _returningFields. AddReadAction must be called once
 * per returned column, in column order.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.ORM;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	public abstract class InsertQuery<TResult> : InsertQuery
	{
		/// <summary>
		/// Stays null until the first AddReadAction call. Each entry copies one reader column into
		/// the result object.
		/// </summary>
		private List<Action<TResult, DbDataReader>> _readActions;

		protected InsertQuery(Databases.Database database, string tableName)
			: base(database, tableName)
		{ }

		public List<TResult> Get(int timeout = 0)
		{
			var (sql, context) = BuildSql();
			// _returningFields is passed as a delegate, so the reader sees its value when reading,
			// not when the lambda is made.
			Func<DbDataReader, List<TResult>> getResult = reader => ResultDataReader.Read<TResult>(reader, context, _readActions, () => _returningFields);
			return Database.Get(sql, getResult, context, timeout, Description);
		}

		public async Task<List<TResult>> GetAsync(int timeout = 0, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			Func<DbDataReader, List<TResult>> getResult = reader => ResultDataReader.Read<TResult>(reader, context, _readActions, () => _returningFields);
			return await Database.GetAsync<List<TResult>>(sql, getResult, context, timeout, Description, token).ConfigureAwait(false);
		}

		public Task<List<TResult>> GetAsync(CancellationToken token = default) => GetAsync(0, token);

		internal void AddReadAction<T>(Action<TResult, T> readField)
		{
			if (_readActions == null) _readActions = new List<Action<TResult, DbDataReader>>();

			// The column ordinal is the registration position: the first call reads column 0 and
			// the second reads column 1.
			var index = _readActions.Count;
			var valueType = typeof(T);
			Action<TResult, DbDataReader> readAction = (obj, reader) =>
			{
				// Only int and string values are read, through GetInt32 and GetString at the
				// captured ordinal.
				if (valueType == typeof(int)) readField(obj, (T)(object)reader.GetInt32(index));
				else if (valueType == typeof(string)) readField(obj, (T)(object)reader.GetString(index));
			};
			_readActions.Add(readAction);
		}
	}
}
