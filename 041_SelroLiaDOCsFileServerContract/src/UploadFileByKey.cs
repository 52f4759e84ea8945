/*
 * Metadata for a key-based upload: DataContract members serialized in Order 1 to 3, with null
 * values left out because EmitDefaultValue is false.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class UploadFileByKey
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string FileKey { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Storage { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual FileAuthToken Token { get; set; }
	}

}
