/*
 * Reference type for report-generator records. Its nested factory builds the reference and a plain
 * ClassTree, and every class yields a ReportGenerator bound to this reference.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Reporting
{
	public class ReportGeneratorReference : SpecialReference<ReportGenerator>
	{
		#region Fields

		internal static class Groups
		{
			/// <summary>
			/// Same value as ReportGenerator.Fields.ReportGeneratorCommands, the link group holding
			/// each generator's commands.
			/// </summary>
			public static readonly Guid ReportGeneratorCommands = new Guid( "93b48e2a-1d5d-455e-ab69-3517e309029a" );
		}

		#endregion

		#region Construction

		private ReportGeneratorReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		#endregion

		#region Overrides

		/// <summary>
		/// The class object is not consulted; all classes map to ReportGenerator.
		/// </summary>
		protected override ReportGenerator CreateReferenceObjectForClass( ClassObject classObject )
		{
			return new ReportGenerator( this );
		}

		#endregion

		#region Nested Types

		internal class Factory : SpecialReferenceFactory<ReportGeneratorReference, ClassTree>
		{
			public override ReportGeneratorReference CreateReference( ParameterGroup masterGroup )
			{
				return new ReportGeneratorReference( masterGroup );
			}

			public override ClassTree CreateClassTree( ParameterGroup masterGroup )
			{
				return new ClassTree( masterGroup );
			}
		}

		#endregion
	}
}
