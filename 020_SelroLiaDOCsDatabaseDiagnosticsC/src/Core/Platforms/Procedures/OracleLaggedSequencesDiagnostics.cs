namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using System.Collections.Generic;

	using SelroLia.DOCs.Database.Sequences;
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения отставших последовательностей (генераторов) в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleLaggedSequencesDiagnostics : LaggedSequencesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения отставших последовательностей (генераторов) в базе данных, реализованной Oracle Database.</summary>
		internal static OracleLaggedSequencesDiagnostics Create() => new OracleLaggedSequencesDiagnostics();

		#endregion

		#region Protected methods

		/// <inheritdoc />
		protected override void CalcMaxColumnValues(DatabaseDiagnosticsContext context, List<SequenceInfo> allSequences)
		{
			/* Для Oracle Database функция MAX не используется */
		}

		#endregion
	}
}
