/*
 * Class object for characteristic-class records; IsCharacterClass is true when IsInherit reports
 * inheritance from the node keyed by CharacteristicClassTypes.Keys.CharacterClass.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Characteristics
{
	public class CharacteristicClassType : ClassObject
	{
		internal CharacteristicClassType( CharacteristicClassTypes owner ) :
			base( owner )
		{
		}

		public new CharacteristicClassTypes Classes => ( CharacteristicClassTypes )base.Classes;

		public bool IsCharacterClass
		{
			get { return IsInherit( CharacteristicClassTypes.Keys.CharacterClass ); }
		}
	}
}
