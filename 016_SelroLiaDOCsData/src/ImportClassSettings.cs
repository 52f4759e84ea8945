/*
 * Import settings for one class, keyed by the class Guid given at construction, with the class
 * properties to apply.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class ImportClassSettings
	{
		public ImportClassSettings(Guid classGuid)
		{
			ClassGuid = classGuid;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid ClassGuid { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual ClassProperties[] Properties { get; set; }
	}
}
