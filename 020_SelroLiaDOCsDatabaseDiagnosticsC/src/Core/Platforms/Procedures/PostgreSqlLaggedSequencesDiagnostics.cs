namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения отставших последовательностей (генераторов) в базе данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlLaggedSequencesDiagnostics : LaggedSequencesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения отставших последовательностей (генераторов) в базе данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlLaggedSequencesDiagnostics Create() => new PostgreSqlLaggedSequencesDiagnostics();

		#endregion
	}
}
