namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения отставших последовательностей (генераторов) в базе данных, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerLaggedSequencesDiagnostics : LaggedSequencesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения отставших последовательностей (генераторов) в базе данных, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerLaggedSequencesDiagnostics Create() => new SqlServerLaggedSequencesDiagnostics();

		#endregion
	}
}
