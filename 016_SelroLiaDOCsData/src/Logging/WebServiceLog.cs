/*
 * Record of one web-service call as a flat data contract: time, service, operation, where it ran,
 * protocol, URI, and request and response text. It does not derive from BaseLogEvent and carries
 * its own Id and EventTime.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Logging.WebServices;

namespace SelroLia.DOCs.Data.Logging
{
	[DataContract]
	public class WebServiceLog
	{
		#region Свойства

		/// <summary>
		/// EmitDefaultValue false leaves an Id of 0 out of the serialized output, as it does for
		/// null strings below.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual long Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual DateTime EventTime { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual Guid WebServiceGuid { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string ServiceContract { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual string OperationName { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual ExecutionPlace ExecutionPlace { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual ProtocolType Protocol { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual string Uri { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual string Request { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual string Response { get; set; }

		#endregion Свойства
	}
}
