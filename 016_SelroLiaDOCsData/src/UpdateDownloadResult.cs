/*
 * Carries four serializable values, a length, a user name, a password and a location, with zero or
 * null ones left out of the serialized form.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class UpdateDownloadResult
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Length { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string UserName { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Password { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string Location { get; set; }
	}
}
