/*
 * Class tree for structure variants, which holds the StructureVariant class key and looks that
 * class up by it; it may be built from a null master group.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.StructureVariants
{
	#nullable enable
	public class StructureVariantsTypes : SpecialClassTree<StructureVariantsType>
	{
		public new class Keys
		{
			public static readonly Guid StructureVariant = new Guid(0x67D17269, 0x115A, 0x46A9, 0xAD, 0x5F, 0xF9, 0x4D, 0xA6, 0x42, 0xC0, 0x1F);
		}

		public StructureVariantsType StructureVariant => this.Find(Keys.StructureVariant);

		internal StructureVariantsTypes(ParameterGroup? group)
			: base(group)
		{
		}

		/// <summary>
		/// Every class Guid yields a plain StructureVariantsType; the Guid does not select a
		/// subtype.
		/// </summary>
		protected override StructureVariantsType CreateClassObject(Guid classGuid)
			=> new StructureVariantsType(this);
	}
}
