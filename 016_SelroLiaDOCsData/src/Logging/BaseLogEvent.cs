/*
 * Defines the abstract base of serialized log events: an id, a time and a source, which the listed
 * subclasses inherit and can carry where a BaseLogEvent is declared.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Logging.SystemLog;
using SelroLia.DOCs.Data.Logging.UpdatesLog;

namespace SelroLia.DOCs.Data.Logging
{
	[DataContract]
	[KnownType(typeof(SystemLogEvent))]
	[KnownType(typeof(UpdatesLogEvent))]
	public abstract class BaseLogEvent
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Int64 EventId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual DateTime EventTime { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual LogEventSource EventSource { get; set; }
	}
}
