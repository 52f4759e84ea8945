/*
 * Serializable request carrying connection parameters, a skip count, a location-only flag, a
 * platform string and an app id. Because EmitDefaultValue is false, members left at zero, false or
 * null are omitted from the serialized output.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class UpdateDownloadRequest
    {
	    [DataMember(Order = 1, EmitDefaultValue = false)]
	    public virtual ConnectionParameters Parameters { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
	    public virtual int Skip { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
	    public virtual bool LocationOnly { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual String Platform { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual String AppId { get; set; }
	}
}
