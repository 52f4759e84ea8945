/*
 * Style set class, exposing its class tree as StyleSetTypes and whether it inherits the class
 * under StyleSetTypes.Keys.StyleSetObject.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.StyleSets
{
	public class StyleSetType : ClassObject
	{
		internal StyleSetType(StyleSetTypes owner) : base(owner)
		{
		}

		public new StyleSetTypes Classes => (StyleSetTypes)base.Classes;

		public bool IsStyleSetObject => IsInherit(StyleSetTypes.Keys.StyleSetObject);
	}
}
