/*
 * Maps the base transaction's savepoint steps onto SQL Server by casting its underlying
 * transaction to SqlTransaction and calling Save or a named Rollback.
 */
#nullable enable

using System.Data.SqlClient;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
    internal sealed class SqlServerDatabaseTransaction : DatabaseTransaction
    {
        public SqlServerDatabaseTransaction(Database database, string transactionName) : base(database, transactionName)
        {

        }

        protected override void CreateSavepoint(string name)
        {
            ((SqlTransaction)_transaction).Save(name);
        }

        /// <summary>
        /// Rolls back to the savepoint whose name equals this transaction's Name.
        /// </summary>
        protected override void RollbackSavepoint()
        {
            ((SqlTransaction)_transaction).Rollback(Name);
        }
    }
}
