/*
 * Data contract with a request id and an optional timeout. EmitDefaultValue = false leaves an
 * empty Guid or a null timeout out of the serialized form, and Order puts the id before the
 * timeout.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.WCF.Communication
{
	[DataContract]
	public class OperationData
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid RequestId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual TimeSpan? Timeout { get; set; }

		/// <summary>
		/// Gives each instance a freshly generated id.
		/// </summary>
		public OperationData(TimeSpan? timeout)
		{
			RequestId = Guid.NewGuid();
			Timeout = timeout;
		}

		public OperationData(Guid requestGuid, TimeSpan? timeout)
		{
			RequestId = requestGuid;
			Timeout = timeout;
		}
	}
}
