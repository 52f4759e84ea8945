/*
 * Gives result macros the report result under an English and a Russian property name. Both
 * properties share one cached field, so reading one after the other replaces the cached accessor
 * with the other type. Alternating reads therefore build a new accessor each time. Each accessor
 * is built from the context's own result, with throwOnError passed as false.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro
{
	public class ReportGenerationResultMacroProvider : MacroProvider
	{
		/// <summary>
		/// Holds whichever language accessor was read last.
		/// </summary>
		private ReportResultAccessor _currentReportResult;

		public ReportGenerationResultMacroProvider( ReportGenerationResultMacroContext context ) : base( context )
		{
		}

		public new ReportGenerationResultMacroContext Context => base.Context as ReportGenerationResultMacroContext;

		[Info( Language.EN, "Report Result" )]
		public ReportResult ReportResult
		{
			get
			{
				// The type test is also false for null, so the first read builds the accessor.
				if( !(_currentReportResult is ReportResult) )
				{
					_currentReportResult = this.Context.CreateReportResultObjectAccessor<ReportResult>( null,
						ReportResult.CreateInstance,
						false );
				}

				return (ReportResult) _currentReportResult;
			}
		}

		/// <summary>
		/// Key ties this Russian entry to the English ReportResult name.
		/// </summary>
		[Info( Language.RU, "Результат отчёта", Key = "ReportResult" )]
		public РезультатОтчёта РезультатОтчёта
		{
			get
			{
				if( !(_currentReportResult is РезультатОтчёта) )
				{
					_currentReportResult = this.Context.CreateReportResultObjectAccessor<РезультатОтчёта>( null,
						РезультатОтчёта.CreateInstance,
						false );
				}

				return (РезультатОтчёта) _currentReportResult;
			}
		}
	}
}
