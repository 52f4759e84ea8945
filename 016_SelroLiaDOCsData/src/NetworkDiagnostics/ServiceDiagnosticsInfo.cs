/*
 * Reports one service's name, address and whether it is alive; an IsAlive of false equals the
 * default and is not serialized.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.NetworkDiagnostics
{
	[DataContract]
	public class ServiceDiagnosticsInfo
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Name { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual bool IsAlive { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Address { get; set; }
	}
}
