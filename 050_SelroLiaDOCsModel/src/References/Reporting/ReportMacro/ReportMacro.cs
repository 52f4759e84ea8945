/*
 * Compiles a report macro into an object-returning Calculate method on a ReportMacroProvider
 * subclass. The formula is normalized first: an empty one returns null, and a bare expression is
 * wrapped in a return statement.
 */
using SelroLia.DOCs.Model.Macros;
using System.Text;
using System;
using System.Linq;

namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro
{
	public class ReportMacro : FormulaMacro
	{
		public ReportMacro()
		{
		}

		public ReportMacro( ReportMacro source ) : base( source )
		{
		}

		public ReportMacro( string source ) : base( source )
		{
		}

		protected override void BuildCompileCode( StringBuilder builder )
		{
			// A null Formula is treated as empty.
			var formula = Formula ?? string.Empty;
			if( formula.Length == 0 )
			{
				formula = "return null;";
			}
			else if( !formula.Contains( "return " ) )
			{
				formula = "return " + formula + ";";
			}

			builder.Append( @"using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References.Reporting.ReportMacro;
using System.Linq;

public class Macro : ReportMacroProvider
{
    public Macro(ReportMacroContext context) : base(context) { }

    public object Calculate()
    {
" ).Append( FormatMethodCore( formula ) ).Append( @"
    }
}" );
		}

		public override int CodeOffset
		{
			// Equals the 12 lines the template writes before the formula body.
			get { return 12; }
		}
	}
}
