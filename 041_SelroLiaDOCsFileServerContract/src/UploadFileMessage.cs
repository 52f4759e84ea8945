/*
 * Data contracts for upload metadata, serialized in the declared Order with default values
 * omitted. UploadFile is the message sent alongside the content stream. UploadFileInfo has the
 * same first four members but a Size in place of the token.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class UploadFile
	{
		/// <summary>
		/// With EmitDefaultValue false, an Id or Version of 0 is not written; the reader still sees
		/// 0 because that is the int default.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int Version { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Storage { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual FileProperties Properties { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual FileAuthToken Token { get; set; }
	}

	[DataContract]
	public class UploadFileInfo
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int Version { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Storage { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual FileProperties Properties { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual long Size { get; set; }
	}
}
