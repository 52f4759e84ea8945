/*
 * Class node of the applicability-records tree; IsApplicabilityRecordsType tests whether it
 * inherits from that tree's known class key.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.Nomenclature.ApplicabilityRecords
{
	public class ApplicabilityRecordsType : ClassObject
	{
		internal ApplicabilityRecordsType(ApplicabilityRecordsTypes owner) : base(owner)
		{
		}

		public ApplicabilityRecordsTypes Classes
		{
			get
			{
				return (ApplicabilityRecordsTypes)base.Classes;
			}
		}

		public bool IsApplicabilityRecordsType
		{
			get
			{
				return IsInherit(ApplicabilityRecordsTypes.Keys.ApplicabilityRecordsType);
			}
		}
	}
}
