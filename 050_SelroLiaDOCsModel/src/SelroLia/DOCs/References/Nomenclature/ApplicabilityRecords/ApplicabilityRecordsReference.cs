/*
 * Exposes the applicability-records reference as a special reference whose objects are
 * ApplicabilityRecordsReferenceObject instances and whose class tree is ApplicabilityRecordsTypes.
 * The constructor is private, so instances come only through the nested Factory, which builds both
 * the reference and its class tree from the same master parameter group.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Nomenclature.ApplicabilityRecords
{
	public class ApplicabilityRecordsReference : SpecialReference<ApplicabilityRecordsReferenceObject>
	{
		private ApplicabilityRecordsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public ApplicabilityRecordsTypes Classes
		{
			get
			{
				return (ApplicabilityRecordsTypes)base.Classes;
			}
		}

		/// <summary>
		/// Returns null for any class that is not an ApplicabilityRecordsType, so objects are made
		/// only for this reference's own class tree.
		/// </summary>
		protected override ApplicabilityRecordsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			ApplicabilityRecordsType optionApplicabilityType = classObject as ApplicabilityRecordsType;
			if (optionApplicabilityType == null)
				return null;
			return new ApplicabilityRecordsReferenceObject(this);
		}

		#region Фабрика
		public class Factory : SpecialReferenceFactory<ApplicabilityRecordsReference, ApplicabilityRecordsTypes>
		{
			internal Factory()
			{
			}

			public override ApplicabilityRecordsReference CreateReference(ParameterGroup masterGroup)
			{
				return new ApplicabilityRecordsReference(masterGroup);
			}

			public override ApplicabilityRecordsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ApplicabilityRecordsTypes(masterGroup);
			}
		}
		#endregion Фабрика
	}
}
