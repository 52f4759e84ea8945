/*
 * Class object for characteristic group class records; IsCharacteristicGroupClass is true when
 * IsInherit reports inheritance from the node keyed by
 * CharacteristicGroupClassTypes.Keys.CharacteristicGroupClass.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Characteristics
{
	public class CharacteristicGroupClassType : ClassObject
	{
		internal CharacteristicGroupClassType( CharacteristicGroupClassTypes owner ) :
			base( owner )
		{
		}

		public new CharacteristicClassTypes Classes => ( CharacteristicClassTypes )base.Classes;

		public bool IsCharacteristicGroupClass
		{
			get { return IsInherit( CharacteristicGroupClassTypes.Keys.CharacteristicGroupClass ); }
		}
	}
}
