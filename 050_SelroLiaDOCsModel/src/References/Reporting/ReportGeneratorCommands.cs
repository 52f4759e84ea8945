/*
 * Reference type for report-generator command records. Its nested factory builds the reference and
 * a plain ClassTree from a master parameter group, and each class yields a ReportGeneratorCommand
 * bound to this reference.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Reporting
{
	public class ReportGeneratorCommands : SpecialReference<ReportGeneratorCommand>
	{
		#region Construction

		private ReportGeneratorCommands( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		#endregion

		#region Overrides

		/// <summary>
		/// The class object is ignored: every class in this reference produces the same command
		/// type.
		/// </summary>
		protected override ReportGeneratorCommand CreateReferenceObjectForClass( ClassObject classObject )
		{
			return new ReportGeneratorCommand( this );
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// The private constructor means instances are built only through this factory.
		/// </summary>
		internal class Factory : SpecialReferenceFactory<ReportGeneratorCommands, ClassTree>
		{
			public override ReportGeneratorCommands CreateReference( ParameterGroup masterGroup )
			{
				return new ReportGeneratorCommands( masterGroup );
			}

			public override ClassTree CreateClassTree( ParameterGroup masterGroup )
			{
				return new ClassTree( masterGroup );
			}
		}

		#endregion
	}
}
