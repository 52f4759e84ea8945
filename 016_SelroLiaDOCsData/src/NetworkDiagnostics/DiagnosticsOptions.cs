/*
 * Input for a network diagnostics run: the client version string, the contract version number and
 * a host name.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.NetworkDiagnostics
{
	[DataContract]
	public class DiagnosticsOptions
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string ClientVersion { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int ContractVersion { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Host { get; set; }
	}
}
