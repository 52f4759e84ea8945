/*
 * A service announcement: the inherited search fields plus version, communication, serializer and
 * compression codes, and extensions. Orders from 100 place these after the base members, and null
 * or zero values are omitted.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.RPC.Discovery
{
	[DataContract]
	public class NotifyMessage : SearchMessage
	{
		#region Свойства

		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual string Version { get; set; }

		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual byte Communication { get; set; }

		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual byte[] DataSerializerAlgorithms { get; set; }

		[DataMember(Order = 103, EmitDefaultValue = false)]
		public virtual byte[] CompressionAlgorithms { get; set; }

		[DataMember(Order = 104, EmitDefaultValue = false)]
		public virtual Dictionary<string, string> Extensions { get; set; }

		#endregion
	}
}
