/*
 * Reference of characteristic group classes, bound to ReferenceId when it is opened from a server
 * connection. It hands out a CharacteristicGroupClassReferenceObject only for classes of type
 * CharacteristicGroupClassType and returns null for any other class. The nested Factory builds the
 * reference and its CharacteristicGroupClassTypes tree from a master parameter group through the
 * private constructor, which takes no connection.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Characteristics
{
	public class CharacteristicGroupClassReference : SpecialReference<CharacteristicGroupClassReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid( "3ced6117-2e9b-4011-a297-3debff235074" );

		public CharacteristicGroupClassReference( ServerConnection connection ) :
			base( connection, ReferenceId )
		{
		}

		private CharacteristicGroupClassReference( ParameterGroup masterGroup ) :
			base( masterGroup )
		{
		}

		public new CharacteristicGroupClassTypes Classes => ( CharacteristicGroupClassTypes )base.Classes;

		protected override CharacteristicGroupClassReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			return classObject is CharacteristicGroupClassType
				? new CharacteristicGroupClassReferenceObject( this )
				: null;
		}

		public new class Factory : SpecialReferenceFactory<CharacteristicGroupClassReference, CharacteristicGroupClassTypes>
		{
			internal Factory() { }

			/// <summary>
			/// Outside this class, the factory is the only route to the master-group constructor,
			/// because that constructor is private.
			/// </summary>
			public override CharacteristicGroupClassReference CreateReference( ParameterGroup masterGroup ) => new CharacteristicGroupClassReference( masterGroup );
			public override CharacteristicGroupClassTypes CreateClassTree( ParameterGroup masterGroup ) => new CharacteristicGroupClassTypes( masterGroup );
		}
	}
}
