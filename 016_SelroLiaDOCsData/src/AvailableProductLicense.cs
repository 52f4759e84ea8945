/*
 * Carries one license's counts, a total and an accessible number, through data-contract
 * serialization; with EmitDefaultValue = false a count of zero is left out of the output.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class AvailableProductLicense
	{
		public AvailableProductLicense() { }

		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual LicenseId LicenseId { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual int TotalCount { get; set; }

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual int AccessibleCount { get; set; }
	}
}
