/*
 * Result of a diagnostics run: one ServiceDiagnosticsInfo per service, null when unset.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.NetworkDiagnostics
{
	[DataContract]
	public class DiagnosticsResult
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual List<ServiceDiagnosticsInfo> Services { get; set; }
	}
}
