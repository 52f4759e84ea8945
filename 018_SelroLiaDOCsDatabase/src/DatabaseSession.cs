/*
 * Wraps a gateway session for a using block: the constructor begins the session, then opens a
 * named transaction or, without a name or with transactions off, opens symmetric keys for the
 * gateway's used certificates. Dispose rolls back anything still opened, disposes the transaction
 * and ends the session, so work must be committed first to persist.
 */
using System;
using System.Data;
using SelroLia.DOCs.Database.Encryption;

namespace SelroLia.DOCs.Database
{
    public class DatabaseSession : IDisposable
    {
        private bool _alreadyDisposed;

        /// <summary>
        /// Passes a null transaction name, so this form never opens a transaction and takes the
        /// symmetric-key path.
        /// </summary>
        public DatabaseSession(DatabaseGateway database)
            : this(database, null)
        {
        }

        public DatabaseSession(DatabaseGateway database, string transactionName, bool useTransaction = true,
            IsolationLevel transactionIsolationLevel = IsolationLevel.Unspecified)
        {
            Database = database ?? throw new ArgumentNullException(nameof(database));

            Database.BeginSession();

            if (!string.IsNullOrEmpty(transactionName) & useTransaction)
            {
                Transaction = Database.CreateTransaction();
                Transaction.Open(transactionName, transactionIsolationLevel);
            }
            else
            {
                CryptoKeysHelper.OpenSymmetricKeys(database, database.Certificates.UsedCertificates, true);
            }
        }

        public DatabaseGateway Database { get; }
        public Transaction Transaction { get; private set; }

        #region IDisposable Members

        public void CommitAndOpen()
        {
            if (Transaction == null)
                return;

            Commit();

            // Reopens with no name and unspecified isolation, so the constructor's name and
            // isolation level are not carried over.
            Transaction.Open(null, IsolationLevel.Unspecified);
        }

        public void Commit()
        {
            if (Transaction?.State == TransactionState.Opened)
                Transaction.Commit();
        }

        public void Rollback()
        {
            if (Transaction?.State == TransactionState.Opened)
                Transaction.Rollback();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so EndSession runs at most once per instance.
            if (_alreadyDisposed) return;

            if (disposing)
            {
                Rollback();

                Transaction?.Dispose();
                Transaction = null;

                Database.EndSession();
            }

            _alreadyDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }
}
