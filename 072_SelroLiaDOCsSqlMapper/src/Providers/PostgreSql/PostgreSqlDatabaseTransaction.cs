/*
 * Maps nested transactions onto savepoints of the open Npgsql transaction. CreateSavepoint saves
 * under the given name, and RollbackSavepoint rolls back to the name held in Name. Both cast
 * _transaction to NpgsqlTransaction.
 */
using Npgsql;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql
{
	/// <summary>
	/// Транзакция PostgreSQL: вложенные транзакции - точки сохранения Npgsql.
	/// </summary>
	internal sealed class PostgreSqlDatabaseTransaction : DatabaseTransaction
	{
		public PostgreSqlDatabaseTransaction(Database database, string transactionName) : base(database, transactionName)
		{
		}

		protected override void CreateSavepoint(string name)
		{
			((NpgsqlTransaction)_transaction).Save(name);
		}

		protected override void RollbackSavepoint()
		{
			((NpgsqlTransaction)_transaction).Rollback(Name);
		}
	}
}
