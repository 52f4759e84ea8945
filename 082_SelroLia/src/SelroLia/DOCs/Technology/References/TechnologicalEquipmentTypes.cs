using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Technology.References
{
	public class TechnologicalEquipmentTypes : SpecialClassTree<TechnologicalEquipmentType>
	{
		/// <summary>
		/// Class ids of this build's own (version 5 UUIDs, URL namespace, of the member's full name).
		/// </summary>
		public class Keys
		{
			public static readonly Guid Equipment = new Guid("5e19e4ad-34d2-5f72-8a41-672123f7444a");
			public static readonly Guid Accessorie = new Guid("8996268a-76f3-5865-b872-6abb854bef18");
			public static readonly Guid Complete = new Guid("2f268921-4575-5e11-91a5-ad2ac7430fac");
		}

		internal TechnologicalEquipmentTypes(ParameterGroup group)
			: base(group)
		{ }

		protected override TechnologicalEquipmentType CreateClassObject(Guid classGuid)
		{
			return new TechnologicalEquipmentType(this);
		}
	}
}
