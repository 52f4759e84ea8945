namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms
{
	using System.Threading;

	using Microsoft.Extensions.Logging;

	using SelroLia.DOCs.DatabaseToolkit;

	/// <inheritdoc />
	/// <summary>
	/// Диагностическая сессия PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlDiagnosticsSession : DatabaseDiagnosticsSession
	{
		#region Closed methods

		/// <inheritdoc />
		private PostgreSqlDiagnosticsSession(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer)
			: base(databaseInfo, settings, logger, informer)
		{
		}

		/// <inheritdoc />
		private PostgreSqlDiagnosticsSession(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer, CancellationToken cancellationToken)
			: base(databaseInfo, settings, logger, informer, cancellationToken)
		{
		}

		#endregion

		#region Internal methods

		/// <summary>Создает диагностическую сессию PostgreSQL.</summary>
		internal static PostgreSqlDiagnosticsSession Create(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer) => new PostgreSqlDiagnosticsSession(databaseInfo, settings, logger, informer);

		/// <summary>Создает диагностическую сессию PostgreSQL.</summary>
		internal static PostgreSqlDiagnosticsSession Create(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer, CancellationToken cancellationToken) => new PostgreSqlDiagnosticsSession(databaseInfo, settings, logger, informer, cancellationToken);

		#endregion
	}
}
