/*
 * Compiles a formula into a void Calculate method on a class derived from
 * ReportGenerationResultMacroProvider. The code acts on the report result instead of returning a
 * value. IsReturnValue is pinned to false, and Clone copies through the copy constructor.
 */
using System.Text;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro
{
	public class ReportGenerationResultFormulaMacro : FormulaMacro
	{
		public ReportGenerationResultFormulaMacro()
		{
		}

		public ReportGenerationResultFormulaMacro( string formula ) : base( formula )
		{
		}

		public ReportGenerationResultFormulaMacro( ReportGenerationResultFormulaMacro source ) : base( source )
		{
		}

		public override bool IsReturnValue
		{
			get { return false; }
			// Assignments are ignored, so IsReturnValue stays false.
			set { }
		}

		public override DynamicMacro Clone()
		{
			// Returns this derived type so the clone keeps this template.
			return new ReportGenerationResultFormulaMacro( this );
		}

		public override int CodeOffset
		{
			// Equals the 12 lines the template writes before the formula body.
			get { return 12; }
		}

		protected override void BuildCompileCode( StringBuilder builder )
		{
			// A blank or whitespace formula becomes "return;", so the void method still compiles.
			var formula = string.IsNullOrWhiteSpace( Formula ) ? "return;" : Formula;
			builder.Append( @"using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Model.References.Reporting.ReportMacro;

public class Macro : ReportGenerationResultMacroProvider
{
    public Macro(ReportGenerationResultMacroContext context) : base(context) { }

    public void Calculate()
    {
" ).Append( FormatMethodCore( formula ) ).Append( @"
    }
}" );
		}
	}
}
