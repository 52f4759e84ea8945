/*
 * Represents one node of a characteristic group class tree, and exposes its owner typed as that
 * specific tree.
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

		/// <summary>
		/// The group class tree that owns this node.
		/// </summary>
		public new CharacteristicGroupClassTypes Classes => ( CharacteristicGroupClassTypes )base.Classes;

		/// <summary>
		/// True when the base IsInherit check reports this node inheriting from the tree's
		/// CharacteristicGroupClass key.
		/// </summary>
		public bool IsCharacteristicGroupClass
		{
			get { return IsInherit( CharacteristicGroupClassTypes.Keys.CharacteristicGroupClass ); }
		}
	}
}
