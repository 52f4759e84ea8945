/*
 * Factory that turns a formula string into a ReportGenerationResultFormulaMacro for callers that
 * work through IFormulaMacroCreator.
 */
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro
{
	public sealed class ReportGenerationResultFormulaCreator : IFormulaMacroCreator
	{
		public FormulaMacro CreateFormula( string formula )
		{
			return new ReportGenerationResultFormulaMacro( formula );
		}
	}
}
