/*
 * Class tree for style sets: it finds the style set class by its Guid key, and CreateClassObject
 * builds a StyleSetType for any class Guid, which it does not use.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.StyleSets
{
	public class StyleSetTypes : SpecialClassTree<StyleSetType>
	{
		public class Keys
		{
			public static readonly Guid StyleSetObject = new Guid("32000c35-6d55-43f2-89b2-39f552adad55");
		}

		internal StyleSetTypes(ParameterGroup group) : base(group)
		{
		}

		public new StyleSetType StyleSetObject => Find(Keys.StyleSetObject);

		protected override StyleSetType CreateClassObject(Guid classGuid)
		{
			return new StyleSetType(this);
		}
	}
}
