/*
 * Maps the savepoint operations of the shared transaction base onto Oracle's OracleTransaction by
 * casting the inherited _transaction, which must hold an OracleTransaction or the cast throws.
 */
using System.Data.Common;
using SelroLia.DOCs.SqlMapper.Databases;
using Oracle.ManagedDataAccess.Client;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle
{
    sealed class OracleDatabaseTransaction : DatabaseTransaction
    {
        public OracleDatabaseTransaction(Database database, string transactionName)
            : base(database, transactionName)
        {
        }

        protected override void CreateSavepoint(string name)
        {
            ((OracleTransaction)_transaction).Save(name);
        }

        /// <summary>
        /// Rolls back to the savepoint named by this transaction's Name, not by a separate
        /// argument.
        /// </summary>
        protected override void RollbackSavepoint()
        {
            ((OracleTransaction)_transaction).Rollback(Name);
        }
    }
}
