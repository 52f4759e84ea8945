using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.Synchronization.Database
{
	/// <summary>
	/// Предоставляет способы работы с структурами таблиц.
	/// </summary>
	public static class DatabaseSchemaManager
	{
		/// <summary>
		/// Возвращает информацию о структуре базы данных.
		/// </summary>
		/// <param name="connection">Соединение с сервером.</param>
		/// <param name="connectionString">Строка подключения.</param>
		/// <param name="token">Токен отмены этой операции.</param>
		/// <returns>Информация о структуре базы данных.</returns>
		/// <exception cref="ObjectDisposedException">Экземпляр объекта удален.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="connection"/> is <see langword="null"/>.</exception>
		/// <exception cref="OperationCanceledException">Операция отменена.</exception>
		/// <exception cref="SystemException">Ошибка при выполнении операции.</exception>
		public static ValueTask<DatabaseInfo> GetSchemaAsync(
			ServerConnection connection,
			String connectionString,
			CancellationToken token = default(CancellationToken))
		{
			// Validated before the adapter is created so that a null connection raises
			// ArgumentNullException and not a null dereference.
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			return GetSchemaCoreAsync(connection, connectionString, token);
		}

		private static async ValueTask<DatabaseInfo> GetSchemaCoreAsync(
			ServerConnection connection,
			String connectionString,
			CancellationToken token)
		{
			var parameters = connection.ConnectionParameters;

			// The adapter is disposed only after the schema query has finished.
			using (var adapter = DatabaseAdapter.Create(parameters.Communication, parameters.DataSerializer, connectionString, false, true, null))
			{
				return await adapter.GetSchemaAsync(token).ConfigureAwait(false);
			}
		}
	}
}
