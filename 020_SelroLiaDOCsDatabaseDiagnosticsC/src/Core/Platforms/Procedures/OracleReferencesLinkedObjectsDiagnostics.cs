namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения ссылки реального хранения, относящейся к объекту неверного типа, в системных таблицах базы данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleReferencesLinkedObjectsDiagnostics : ReferencesLinkedObjectsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения ссылки реального хранения, относящейся к объекту неверного типа, в системных таблицах базы данных, реализованной Oracle Database.</summary>
		internal static OracleReferencesLinkedObjectsDiagnostics Create() => new OracleReferencesLinkedObjectsDiagnostics();

		#endregion
	}
}
