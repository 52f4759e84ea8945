/*
 * Class tree for applicability records; it exposes its known class by GUID key and builds each
 * class node as an ApplicabilityRecordsType.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Nomenclature.ApplicabilityRecords
{
	public class ApplicabilityRecordsTypes : SpecialClassTree<ApplicabilityRecordsType>
	{
		public class Keys
		{
			public static readonly Guid ApplicabilityRecordsType = new Guid("d49bf4b8-34ff-4a99-82b4-c8dfbda082e8");
		}

		internal ApplicabilityRecordsTypes(ParameterGroup group) : base(group)
		{
		}

		public ApplicabilityRecordsType ApplicabilityRecordsType
		{
			get
			{
				return Find(Keys.ApplicabilityRecordsType);
			}
		}

		/// <summary>
		/// The GUID is ignored, so every class in the tree gets the same node type.
		/// </summary>
		protected override ApplicabilityRecordsType CreateClassObject(Guid classGuid)
		{
			return new ApplicabilityRecordsType(this);
		}
	}
}
