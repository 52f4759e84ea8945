/*
 * Adds Oracle savepoint handling to the shared transaction model. Savepoints are created with
 * OracleTransaction.Save and rolled back by the transaction's Name, and their names are capped at
 * 30 characters.
 */
using Oracle.ManagedDataAccess.Client;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Удалить ненужную подавление")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0054:Упрощение присваивания с помощью составного присваивания")]
	public class OracleDatabaseTransaction : Transaction
	{
		public OracleDatabaseTransaction(OracleDatabaseGateway database) : base(database)
		{
		}

		protected override void CreateSavepoint(string name)
		{
			((OracleTransaction)_transaction).Save(name);
		}

		protected override void RollbackSavepoint()
		{
			// Skips the rollback when the transaction no longer has a connection.
			if (_transaction.Connection != null)
				((OracleTransaction)_transaction).Rollback(Name);
		}

		protected override int MaxSavepointNameLength => 30;
	}
}
