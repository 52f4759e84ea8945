/*
 * Typed select that builds its SQL, executes it through Database, and maps the reader into a list
 * of TResult via ResultDataReader. Custom per-column readers registered with AddReadAction are
 * handed to that mapper together with the query's Field names.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.ORM;

namespace SelroLia.DOCs.SqlMapper.Queries {
	public abstract class SelectQuery<TResult> : SelectQuery {
		/// <summary>
		/// Stays null until the first AddReadAction call; an action's position in the list equals
		/// the column ordinal it reads.
		/// </summary>
		private List<Action<TResult, DbDataReader>> _readActions;

		protected SelectQuery(Database database, string tableName, string alias) : base(database, tableName, alias) {
		}

		/// <summary>
		/// Reading results from DB.
		/// </summary>
		/// <param name="timeout">Timeout of command.</param>
		public List<TResult> Get(int timeout = 0) {
			(string cmdText, SqlContext context) = BuildSql();

			// Field names are supplied as a function, so _fields is enumerated only if Read
			// invokes it, and entries that are not Field are skipped.
			Func<DbDataReader, List<TResult>> read = reader => ResultDataReader.Read<TResult>(reader, context, _readActions, () => _fields.OfType<Field>().Select(f => f.Name));
			return Database.Get(cmdText, read, context, timeout, Description);
		}

		/// <summary>
		/// Async reading results from DB.
		/// </summary>
		/// <param name="timeout">Timeout of command.</param>
		/// <param name="token">Cancellation token.</param>
		public async Task<List<TResult>> GetAsync(int timeout = 0, CancellationToken token = default(CancellationToken)) {
			(string cmdText, SqlContext context) = BuildSql();

			Func<DbDataReader, List<TResult>> read = reader => ResultDataReader.Read<TResult>(reader, context, _readActions, () => _fields.OfType<Field>().Select(f => f.Name));
			return await Database.GetAsync(cmdText, read, context, timeout, Description, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Async reading results from DB.
		/// </summary>
		/// <param name="token">Cancellation token.</param>
		public Task<List<TResult>> GetAsync(CancellationToken token = default(CancellationToken)) => GetAsync(0, token);

		internal void AddReadAction<T>(Action<TResult, T> readField) {
			if (_readActions == null) {
				_readActions = new List<Action<TResult, DbDataReader>>();
			}

			// Captured at registration: the first action reads column 0, the second column 1, and
			// so on.
			int index = _readActions.Count;
			Type valueType = typeof(T);
			Action<TResult, DbDataReader> read = (obj, reader) => {
				if (valueType == typeof(int)) {
					readField(obj, (T)(object)reader.GetInt32(index));
				} else if (valueType == typeof(string)) {
					// Example: for an AddReadAction<string> added second, a DBNull in column 1
					// hands null to readField instead of calling GetString.
					readField(obj, (T)(object)(reader.IsDBNull(index) ? null : reader.GetString(index)));
				}
			};

			_readActions.Add(read);
		}
	}
}
