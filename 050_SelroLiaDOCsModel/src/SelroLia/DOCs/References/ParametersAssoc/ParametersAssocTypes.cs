/*
 * Class tree for parameter associations, which holds the key of the ParametersAssociation class
 * and looks that class up by it.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ParametersAssoc
{
	public class ParametersAssocTypes : SpecialClassTree<ParametersAssocType>
	{
		public new class Keys
		{
			public static readonly Guid ParametersAssociation = new Guid(0x4D1DB05E, 0x19CC, 0x48F7, 0xB8, 0x36, 0x70, 0x02, 0x15, 0x60, 0x95, 0xFA);
		}

		public ParametersAssocType ParametersAssociation => this.Find(Keys.ParametersAssociation);

		internal ParametersAssocTypes(ParameterGroup group)
			: base(group)
		{
		}

		/// <summary>
		/// The Guid is ignored, so every class in this tree becomes a ParametersAssocType.
		/// </summary>
		protected override ParametersAssocType CreateClassObject(Guid classGuid)
			=> new ParametersAssocType(this);
	}
}
