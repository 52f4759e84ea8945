/*
 * Class tree for characteristic group class records. CreateClassObject ignores the Guid it
 * receives and makes a CharacteristicGroupClassType for every class. CharacteristicGroupClass
 * finds the node under Keys.CharacteristicGroupClass, the same key that IsCharacteristicGroupClass
 * tests against.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Characteristics
{
	public class CharacteristicGroupClassTypes : SpecialClassTree<CharacteristicGroupClassType>
	{
		internal CharacteristicGroupClassTypes( ParameterGroup group ) :
			base( group )
		{
		}

		public CharacteristicGroupClassType CharacteristicGroupClass => Find( Keys.CharacteristicGroupClass );

		protected override CharacteristicGroupClassType CreateClassObject( Guid classGuid )
		{
			return new CharacteristicGroupClassType( this );
		}

		public class Keys
		{
			public static readonly Guid CharacteristicGroupClass = new Guid( "fdac3287-fbb5-4a1f-ad25-6e6d680e1209" );
		}
	}
}
