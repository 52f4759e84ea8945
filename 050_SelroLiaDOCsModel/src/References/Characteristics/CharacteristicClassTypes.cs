/*
 * Class tree for characteristic-class records, built over a parameter group. CreateClassObject
 * ignores the Guid it receives and makes a CharacteristicClassType for every class, and
 * CharacterClass finds the node keyed by Keys.CharacterClass.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Characteristics
{
	public class CharacteristicClassTypes : SpecialClassTree<CharacteristicClassType>
	{
		internal CharacteristicClassTypes( ParameterGroup group ) :
			base( group )
		{
		}

		public CharacteristicClassType CharacterClass => Find( Keys.CharacterClass );

		protected override CharacteristicClassType CreateClassObject( Guid classGuid )
		{
			return new CharacteristicClassType( this );
		}

		public class Keys
		{
			public static readonly Guid CharacterClass = new Guid( "a7889c48-a8b7-4f5e-abff-afb1c86ae858" );
		}
	}
}
