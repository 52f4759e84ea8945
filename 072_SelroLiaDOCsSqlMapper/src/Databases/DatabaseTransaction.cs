using System;
using System.Data.Common;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Транзакция сеанса подключения. Первая транзакция соединения начинает транзакцию сервера;
	/// вложенная (при уже открытой) делает точку сохранения с именем транзакции в той же
	/// транзакции сервера, ее откат - откат к этой точке, ее подтверждение ничего не меняет до
	/// подтверждения внешней. Команды, созданные при открытой транзакции, выполняются в ней.
	/// </summary>
	internal class DatabaseTransaction
	{
		protected DbTransaction _transaction;
		private bool _isSavepoint;

		public DatabaseTransaction(Database database, string transactionName)
		{
			Database = database ?? throw new ArgumentNullException(nameof(database));
			if (string.IsNullOrWhiteSpace(transactionName))
				throw new ArgumentNullException(nameof(transactionName));

			Name = transactionName;
		}

		public Database Database { get; }

		public string Name { get; }

		public TransactionState State { get; private set; }

		public void Open()
		{
			if (State == TransactionState.Opened)
				throw new InvalidOperationException($"Transaction '{Name}' is already open");

			var executor = Database.Executor;
			var current = executor.GetCurrentTransaction();
			if (current == null)
			{
				_transaction = executor.BeginTransaction();
				_isSavepoint = false;
			}
			else
			{
				_transaction = current._transaction;
				_isSavepoint = true;
				CreateSavepoint(Name);
			}

			State = TransactionState.Opened;
			executor.OnTransactionStarted(this);
		}

		public void Commit()
		{
			CheckOpened();

			if (!_isSavepoint)
				_transaction.Commit();

			End(TransactionState.Commited);
		}

		public void Rollback()
		{
			CheckOpened();

			if (_isSavepoint)
				RollbackSavepoint();
			else
				_transaction.Rollback();

			End(TransactionState.Rollbacked);
		}

		/// <summary>
		/// The provider transaction, null while not open.
		/// </summary>
		internal DbTransaction GetTransaction() => _transaction;

		internal void OnCreateCommand(DbCommand command)
		{
			command.Transaction = _transaction;
		}

		/// <summary>
		/// Точка сохранения внутри открытой транзакции (SAVEPOINT имя).
		/// </summary>
		protected virtual void CreateSavepoint(string name)
		{
			ExecuteInTransaction("SAVEPOINT " + name);
		}

		/// <summary>
		/// Откат к точке сохранения с именем транзакции (ROLLBACK TO SAVEPOINT имя).
		/// </summary>
		protected virtual void RollbackSavepoint()
		{
			ExecuteInTransaction("ROLLBACK TO SAVEPOINT " + Name);
		}

		private void ExecuteInTransaction(string sql)
		{
			using (var command = _transaction.Connection.CreateCommand())
			{
				command.Transaction = _transaction;
				command.CommandText = sql;
				command.ExecuteNonQuery();
			}
		}

		private void CheckOpened()
		{
			if (State != TransactionState.Opened)
				throw new InvalidOperationException($"Transaction '{Name}' is not open");
		}

		private void End(TransactionState state)
		{
			State = state;
			Database.Executor.OnTransactionEnded(this);
			if (!_isSavepoint)
				_transaction.Dispose();
			_transaction = null;
		}
	}
}
