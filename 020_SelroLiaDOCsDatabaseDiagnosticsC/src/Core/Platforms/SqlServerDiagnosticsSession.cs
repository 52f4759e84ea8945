namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms
{
	using System.Threading;

	using Microsoft.Extensions.Logging;

	using SelroLia.DOCs.DatabaseToolkit;

	/// <inheritdoc />
	/// <summary>
	/// Диагностическая сессия Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerDiagnosticsSession : DatabaseDiagnosticsSession
	{
		#region Closed methods

		/// <inheritdoc />
		private SqlServerDiagnosticsSession(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer)
			: base(databaseInfo, settings, logger, informer)
		{
		}

		/// <inheritdoc />
		private SqlServerDiagnosticsSession(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer, CancellationToken cancellationToken)
			: base(databaseInfo, settings, logger, informer, cancellationToken)
		{
		}

		#endregion

		#region Internal methods

		/// <summary>Создает диагностическую сессию Microsoft SQL Server.</summary>
		internal static SqlServerDiagnosticsSession Create(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer) => new SqlServerDiagnosticsSession(databaseInfo, settings, logger, informer);

		/// <summary>Создает диагностическую сессию Microsoft SQL Server.</summary>
		internal static SqlServerDiagnosticsSession Create(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer, CancellationToken cancellationToken) => new SqlServerDiagnosticsSession(databaseInfo, settings, logger, informer, cancellationToken);

		#endregion
	}
}
