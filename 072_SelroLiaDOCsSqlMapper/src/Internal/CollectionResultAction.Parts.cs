/*
 * Blocks the partial-read and packet-read entry points for collection results. Each of the four
 * overrides throws NotSupportedException with the full name of T, so callers must use the
 * whole-result path. Because the overrides are sealed, derived collection actions cannot turn them
 * back on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Internal
{
	internal abstract partial class CollectionResultAction<T>
	{
		// Коллекция читается целиком (Fill); чтение части строк и чтение пакетами для коллекций не
		// поддерживается, как и для скалярных результатов (ScalarResultAction).

		public sealed override T Get(Database database, string sql, int readOffset, int readCount, SqlContext context, int timeout, string description)
		{
			throw new NotSupportedException(typeof(T).FullName);
		}

		public sealed override Task<T> GetAsync(Database database, string sql, int readOffset, int readCount, SqlContext context, int timeout, string description, CancellationToken token)
		{
			throw new NotSupportedException(typeof(T).FullName);
		}

		public sealed override void Read(Database database, Action<T> onPartLoaded, int packetSize, string sql, SqlContext context, int timeout, string description, int pageSize)
		{
			throw new NotSupportedException(typeof(T).FullName);
		}

		/// <summary>
		/// The method is not async, so the exception is thrown by the call itself and is not
		/// returned as a faulted Task.
		/// </summary>
		public sealed override Task ReadAsync(Database database, Func<T, ValueTask> onPartLoaded, int packetSize, string sql, SqlContext context, int timeout, string description, int pageSize, CancellationToken token)
		{
			throw new NotSupportedException(typeof(T).FullName);
		}
	}
}
