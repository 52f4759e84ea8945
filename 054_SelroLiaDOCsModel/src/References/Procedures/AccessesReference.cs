/*
 * Provides the reference that holds access objects. Its nested Factory builds both the reference
 * and its AccessesTypes class tree from the same master parameter group. The private constructor
 * means only that factory creates instances.
 */
using System;

using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class AccessesReference : SpecialReference<AccessObject>
	{
		public static readonly Guid Guid = new Guid( "fa30401e-975a-40d4-9e9e-3e4e339e14d5" );

		#region - Конструкторы -

		private AccessesReference( ParameterGroup group )
			: base( group )
		{
		}

		#endregion

		#region - SpecialReference -

		/// <summary>
		/// Yields a new AccessObject only for AccessType classes; any other class gives null.
		/// </summary>
		protected override AccessObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			AccessObject result = null;

			if ( classObject is AccessType )
				result = new AccessObject( this );

			return result;
		}

		#endregion

		#region - Классы -

		/// <summary>
		/// Uses an as-cast, so this is null if the base class tree is not an AccessesTypes.
		/// </summary>
		public AccessesTypes Classes
		{
			get { return base.Classes as AccessesTypes; }
		}

		#endregion

		#region - Factory -

		internal class Factory : SpecialReferenceFactory<AccessesReference, AccessesTypes>
		{
			public override AccessesReference CreateReference( ParameterGroup masterGroup )
			{
				return new AccessesReference( masterGroup );
			}

			public override AccessesTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new AccessesTypes( masterGroup );
			}
		}

		#endregion
	}
}
