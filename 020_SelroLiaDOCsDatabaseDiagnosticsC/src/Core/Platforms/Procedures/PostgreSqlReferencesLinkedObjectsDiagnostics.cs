namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения ссылки реального хранения, относящейся к объекту неверного типа, в системных таблицах базы данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlReferencesLinkedObjectsDiagnostics : ReferencesLinkedObjectsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения ссылки реального хранения, относящейся к объекту неверного типа, в системных таблицах базы данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlReferencesLinkedObjectsDiagnostics Create() => new PostgreSqlReferencesLinkedObjectsDiagnostics();

		#endregion
	}
}
