namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения каждого вторичного ключа с отсутствующим индексом, который обязан был создан для него, в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleForeignKeysIndexingDiagnostics : ForeignKeysIndexingDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения каждого вторичного ключа с отсутствующим индексом, который обязан был создан для него, в базе данных, реализованной Oracle Database.</summary>
		internal static OracleForeignKeysIndexingDiagnostics Create() => new OracleForeignKeysIndexingDiagnostics();

		#endregion
	}
}
