/*
 * Compiles a report formula into a generated Macro class whose Context property is retyped to
 * ReportMacroContext. Calculate returns the type from GetReturnClassCode. The body comes from
 * GetInnerCode, formatted by FormatMethodCore. The constructor adds the reporting assembly's
 * location to References so the generated code can compile against its types.
 */
using System.Text;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro
{
	public class ReportFormulaMacro : FormulaMacro
	{
		public ReportFormulaMacro( string formula ) : base( formula )
		{
			// Resolved from the assembly that defines IReportGenerationContext.
			this.References.Add( typeof( SelroLia.Reporting.IReportGenerationContext ).Assembly.Location );
		}

		protected override void BuildCompileCode( StringBuilder builder )
		{
			// The full name lets the generated code name the context type without a using
			// directive for its namespace.
			var macroContextClassName = typeof( ReportMacroContext ).FullName;
			builder.Append( @"using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using System.Linq;" ).Append( GetNamespaces() ).Append( @"

public class Macro : MacroProvider
{
    public Macro(MacroContext context) : base(context) { }

    public new " ).Append( macroContextClassName ).Append( @" Context => (" ).Append( macroContextClassName ).Append( @")base.Context;

    public " ).Append( GetReturnClassCode() ).Append( @" Calculate()
    {
" ).Append( FormatMethodCore( GetInnerCode() ) ).Append( @"
    }
}" );
		}

		/// <summary>
		/// Set independently of the template; the number of lines written before the body also
		/// depends on what GetNamespaces appends.
		/// </summary>
		public override int CodeOffset
		{
			get { return 14; }
		}
	}
}
