/*
 * Macro context for code run on a generated report's result. It wraps the generation context in a
 * ReportGenerationResult created once at construction. CreateReportResultObjectAccessor hands a
 * result and this context to a creator delegate, using that stored result when given null.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro
{
	public class ReportGenerationResultMacroContext : MacroContext
	{
		internal ReportGenerationResultMacroContext( ServerConnection connection, ReportGenerationContext context )
			: base( connection )
		{
			// Created once, so every accessor built with a null argument shares this result.
			this.ReportGenerationResult = new ReportGenerationResult( context );
		}

		public ReportGenerationResult ReportGenerationResult { get; }

		internal T CreateReportResultObjectAccessor<T>( ReportGenerationResult reportGenerationResult, ReportResultAccessor.CreateInstanceDelegate<T> reportResultCreator, bool throwOnError = true )
			where T : ReportResultAccessor
		{
			// Null means the result owned by this context.
			if( reportGenerationResult == null )
			{
				reportGenerationResult = this.ReportGenerationResult;
			}
			return reportResultCreator( reportGenerationResult, this );
		}
	}
}
