namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения каждого вторичного ключа с отсутствующим индексом, который обязан был создан для него, в базе данных, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerForeignKeysIndexingDiagnostics : ForeignKeysIndexingDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения каждого вторичного ключа с отсутствующим индексом, который обязан был создан для него, в базе данных, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerForeignKeysIndexingDiagnostics Create() => new SqlServerForeignKeysIndexingDiagnostics();

		#endregion
	}
}
