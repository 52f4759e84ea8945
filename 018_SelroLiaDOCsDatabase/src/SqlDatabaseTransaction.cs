/*
 * Adds SQL Server savepoints to the base transaction through SqlTransaction.Save and Rollback by
 * name, with names capped at 32 characters.
 */
using System.Data.SqlClient;

namespace SelroLia.DOCs.Database
{
    public class SqlDatabaseTransaction : Transaction
    {
        public SqlDatabaseTransaction( SqlDatabaseGateway database )
            : base( database )
        {
        }

        protected override void CreateSavepoint( string name )
        {
            ( (SqlTransaction)_transaction ).Save( name );
        }

        /// <summary>
        /// SqlTransaction.Connection is null once the transaction has completed, so no rollback is
        /// attempted then.
        /// </summary>
        protected override void RollbackSavepoint()
        {
            if( _transaction.Connection != null )
                ( (SqlTransaction)_transaction ).Rollback( Name );
        }

        protected override int MaxSavepointNameLength
        {
            get { return 32; }
        }
    }
}
