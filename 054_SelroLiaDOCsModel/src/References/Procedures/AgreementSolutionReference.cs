/*
 * Builds the reference of an agreement step's solutions over a master parameter group. The nested
 * Factory creates both the reference and its class tree, and the reference creates objects only
 * for the solution class.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Решения шага "Согласование" (группа AgreementObject.Groups.Solutions).
	/// </summary>
	public class AgreementSolutionReference : SpecialReference<AgreementSolutionReferenceObject>
	{
		/// <summary>
		/// Private, so instances come only through the nested Factory.
		/// </summary>
		private AgreementSolutionReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		/// <summary>
		/// Narrows the class tree; the cast throws InvalidCastException if the base tree is of
		/// another type.
		/// </summary>
		public new AgreementSolutionTypes Classes => (AgreementSolutionTypes)base.Classes;

		protected override AgreementSolutionReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			// Any other class yields null, so no object is created for it.
			return classObject is AgreementSolutionType ? new AgreementSolutionReferenceObject( this ) : null;
		}

		public class Factory : SpecialReferenceFactory<AgreementSolutionReference, AgreementSolutionTypes>
		{
			internal Factory()
			{
			}

			public override AgreementSolutionReference CreateReference( ParameterGroup masterGroup )
			{
				return new AgreementSolutionReference( masterGroup );
			}

			public override AgreementSolutionTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new AgreementSolutionTypes( masterGroup );
			}
		}
	}
}
