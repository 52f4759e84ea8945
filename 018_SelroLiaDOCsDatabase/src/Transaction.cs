namespace SelroLia.DOCs.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Database.Encryption;
    
    /// <summary>
    /// Класс, описывающий транзакцию
    /// </summary>
    public abstract class Transaction : IDisposable
    {
        /// <summary>
        /// Транзакция (нативная)
        /// </summary>
        protected DbTransaction _transaction;

        /// <summary>
        /// Флаг для контроля очистки только своих транзакций
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// Флаг использования нативных транзакций
        /// </summary>
        public static bool UseDbTransactions { get; set; } = true;

        /// <summary>
        /// Действия, выполняемые после подтверждения транзакции
        /// </summary>
        private List<Action> AfterCommitActions { get; set; }

        /// <summary>
        /// Действия, выполняемые после отката транзакции
        /// </summary>
        private List<Action> AfterRollbackActions { get; set; }

        #region Reference

        /// <summary>
        /// Максимальная длина имени savepoint для база данных
        /// </summary>
        protected abstract int MaxSavepointNameLength { get; }

        /// <summary>
        /// Создает савепоинт
        /// </summary>
        /// <param name="name">Имя савепоинта</param>
        protected abstract void CreateSavepoint(string name);

        /// <summary>
        /// Откатывает транзакцию к савепоинту
        /// </summary>
        protected abstract void RollbackSavepoint();
        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="database">База данных</param>
        protected Transaction(DatabaseGateway database)
        {
            Database = database;
        }

        /// <summary>
        /// Освобождает все ресурсы, используемые транзакцией.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Освобождает ресурсы, занятые транзакцией. При работе транзакции откатывает транзакцию к последнему устоявшемуся состоянию (к начальному состоянию при транзакции без савепоинтов)
        /// </summary>
        /// <param name="disposing">Если значение равно <see langword="true" />, освобождает ресурсы как управляемых, так и неуправляемых объектов; если равно <see langword="false" />, освобождает только неуправляемые ресурсы.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                // Rollback throws unless this is the current transaction, so an opened transaction
                // that is disposed out of nesting order raises an exception here.
                if (disposing && State == TransactionState.Opened)
                {
                    Rollback();
                }

                _isDisposed = true;
            }
        }

        /// <summary>
        /// База данных
        /// </summary>
        public DatabaseGateway Database { get; private set; }

        /// <summary>
        /// Состояние транзакции
        /// </summary>
        public TransactionState State { get; protected set; }

        /// <summary>
        /// Имя текущей транзакции
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Начало транзакции с указанием уровня изоляции и имени транзакции
        /// </summary>
        /// <param name="name">Имя транзакции</param>
        /// <param name="isolationLevel">Уровень изоляции</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        public void Open(string name = null, IsolationLevel isolationLevel = IsolationLevel.Unspecified)
        {
            // Open is allowed only from None or Commited. An opened or rolled-back transaction
            // throws here.
            if (State.NotOneOf(TransactionState.None, TransactionState.Commited))
            {
                throw new InvalidOperationException(string.Format("Open transaction error. Transaction name: {0}, Transaction state: {1}, Current transaction: {2}",
                    Name, State, Database.CurrentTransaction?.Name));
            }

            if (Database.CurrentTransaction == null)
            {
                // When UseDbTransactions is false, _transaction stays null and commands are bound
                // to no transaction.
                if (UseDbTransactions)
                {
                    _transaction = Database.BeginTransaction(isolationLevel);
                }
            }
            else
            {
                // Проверка имени транзакции
                if (name != null)
                {
                    // Surrounding spaces are ignored, so " a " and "a" count as the same name.
                    name = name.Trim();
                }

                if (string.IsNullOrEmpty(name) ||
                    name.Length > MaxSavepointNameLength ||
                    Database.ContainsTransaction(name))
                {
                    // A name that is empty, too long or already used is replaced by a generated
                    // one. For example, a TransactionCount of 2 gives "Savepoint2".
                    name = $"Savepoint{Database.TransactionCount}";
                }

                if (UseDbTransactions)
                {
                    // A savepoint shares the outer native transaction, so commands bound through
                    // OnCommandExecuting run inside it.
                    _transaction = Database.CurrentTransaction._transaction;
                    CreateSavepoint(name);
                }
            }

            Name = name;
            State = TransactionState.Opened;

            Database.OnTransactionStarted(this);

            // Keys are opened on every Open, including each savepoint.
            CryptoKeysHelper.OpenSymmetricKeys(Database, Database.Certificates.UsedCertificates, true);
        }

        /// <summary>
        /// Подтверждает все изменения объекта обращения к данным до объекта обращения к данным в транзакции.
        /// </summary>
        /// <exception cref="System.InvalidOperationException"></exception>
        public void Commit()
        {
            // Only the current, innermost transaction may commit, so nested transactions must end
            // innermost first.
            if (State != TransactionState.Opened || Database.CurrentTransaction != this)
            {
                throw new InvalidOperationException(string.Format("Commit transaction error. Transaction name: {0}, Transaction state: {1}, Current transaction: {2}",
                    Name, State, Database.CurrentTransaction?.Name));
            }

            // Only the outermost transaction (count 1) commits the native transaction and runs the
            // after-commit actions. A nested commit only marks itself committed and discards its
            // own callbacks without running them.
            if (Database.TransactionCount == 1)
            {
                // If the connection is missing or closed, nothing is committed and no callbacks
                // run, yet the state still becomes Commited.
                bool transactionNotClosed = _transaction?.Connection != null &&
                                            (_transaction.Connection.State == ConnectionState.Open ||
                                             _transaction.Connection.State == ConnectionState.Executing);

                if (UseDbTransactions && transactionNotClosed)
                {
                    _transaction.Commit();
                    // An exception from a callback leaves Commit before the actions are cleared
                    // and before the state changes.
                    PerformActions(AfterCommitActions);
                }
            }

            ClearActions();
            State = TransactionState.Commited;

            Database.OnTransactionEnded(this);
        }

        /// <summary>
        /// Выполняет откат для транзакции.
        /// </summary>
        /// <exception cref="System.InvalidOperationException"></exception>
        public void Rollback()
        {
            if (State != TransactionState.Opened || Database.CurrentTransaction != this)
            {
                throw new InvalidOperationException(string.Format("Rollback transaction error. Transaction name: {0}, Transaction state: {1}, Current transaction: {2}",
                    Name, State, Database.CurrentTransaction?.Name));
            }

            if (UseDbTransactions)
            {
                // The outermost rollback ends the native transaction and disposes it. A nested
                // rollback returns only to its savepoint and leaves the shared transaction open.
                if (Database.TransactionCount == 1)
                {
                    DbConnection connection = _transaction?.Connection;

                    // On a missing or closed connection the native rollback and the after-rollback
                    // actions are skipped, but the transaction is still disposed.
                    if (connection != null && (connection.State == ConnectionState.Open || connection.State == ConnectionState.Executing))
                    {
                        _transaction?.Rollback();
                        PerformActions(AfterRollbackActions);
                    }

                    _transaction?.Dispose();
                    _transaction = null;
                }
                else
                {
                    RollbackSavepoint();
                }
            }
            ClearActions();
            State = TransactionState.Rollbacked;

            Database.OnTransactionEnded(this);
        }

        /// <summary>
        /// Нативный объект транзакции базы данных
        /// </summary>
        internal DbTransaction GetTransaction()
        {
            return _transaction;
        }

        /// <summary>
        /// Привязка транзакции к команде
        /// </summary>
        /// <param name="command">Команда</param>
        internal void OnCommandExecuting(DbCommand command)
        {
            if (UseDbTransactions)
            {
                command.Transaction = _transaction;
            }
        }

        /// <summary>
        /// Добавляет действие, выполняемое после подтверждения транзакции
        /// </summary>
        /// <param name="afterCommitAction">Действие</param>
        public void AddAfterCommitAction(Action afterCommitAction)
        {
            if (afterCommitAction == null) { throw new ArgumentNullException(nameof(afterCommitAction)); }

            if (AfterCommitActions == null)
            {
                // The list is created on the first registration, so a transaction without
                // callbacks allocates nothing.
                AfterCommitActions = new List<Action>(4);
            }

            AfterCommitActions.Add(afterCommitAction);
        }

        /// <summary>
        /// Добавляет действие, выполняемое после отката транзакции
        /// </summary>
        /// <param name="afterRollbackAction">Действие</param>
        public void AddAfterRollbackAction(Action afterRollbackAction)
        {
            if (afterRollbackAction == null) { throw new ArgumentNullException(nameof(afterRollbackAction)); }

            if (AfterRollbackActions == null)
            {
                AfterRollbackActions = new List<Action>(4);
            }

            AfterRollbackActions.Add(afterRollbackAction);
        }

        /// <summary>
        /// Выполняет все установленные действия
        /// </summary>
        /// <param name="actions">Действия, которые нужно выполнить</param>
        private void PerformActions(List<Action> actions)
        {
            if (actions == null)
            {
                return;
            }

            // Callbacks run in the order they were added.
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i]?.Invoke();
            }
        }

        /// <summary>
        /// Удаление действующих функций
        /// </summary>
        private void ClearActions()
        {
            // Runs at every end, so callbacks registered on a nested transaction never run when
            // the outer transaction ends.
            AfterCommitActions = null;
            AfterRollbackActions = null;
        }
    }
}
