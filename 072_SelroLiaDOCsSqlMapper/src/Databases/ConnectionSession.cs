/*
 * Scopes a unit of work on a Database. Open registers the session with the database executor, and
 * the transaction is created only when GetTransaction is first called. Dispose rolls back anything
 * still open and then ends the session on the executor, so callers must Commit before disposing to
 * keep their changes.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public sealed class ConnectionSession : IDisposable
	{
		private readonly Database _database;

		private DatabaseTransaction _transaction;

		private ConnectionSession(Database database, string transactionName)
		{
			if (transactionName != null)
			{
				// Нельзя иметь в имени транзакций пробелы в начале или конце
				if (transactionName[0] == ' ' || transactionName[transactionName.Length - 1] == ' ')
					throw new InvalidOperationException(transactionName);
			}

			_database = database ?? throw new ArgumentNullException(nameof(database));
			TransactionName = transactionName;
		}

		public static ConnectionSession Open(Database database, string transactionName = null)
		{
			var connectionSession = new ConnectionSession(database, transactionName);

			database.Executor.PrepareBeginSession(connectionSession);
			return connectionSession;
		}

		public static ConnectionSession Open(Database database, Func<bool> condition, string transactionName = null)
		{
			// A false condition returns null and begins no session. A using statement over null
			// simply skips Dispose.
			if (!condition())
				return null;

			return Open(database, transactionName);
		}

		public string TransactionName { get; }

		public void Commit()
		{
			if (_transaction?.State == TransactionState.Opened)
			{
				_transaction.Commit();
			}
		}

		public void Rollback()
		{
			if (_transaction?.State == TransactionState.Opened)
			{
				_transaction.Rollback();
			}
		}

		/// <summary>
		/// The transaction is created lazily and cached, so every call in one session shares it.
		/// Commit and Rollback do nothing until this has run.
		/// </summary>
		internal DatabaseTransaction GetTransaction() => _transaction ?? (_transaction = _database.CreateTransaction(TransactionName));

		public void Dispose()
		{
			if (_transaction?.State == TransactionState.Opened)
			{
				_transaction.Rollback();
			}

			_transaction = null;
			_database.Executor.EndSession();

			GC.SuppressFinalize(this);
		}
	}
}
