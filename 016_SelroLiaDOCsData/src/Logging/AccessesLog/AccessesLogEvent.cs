using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.AccessesLog
{
	/// <summary>
	/// Событие журнала доступа.
	/// </summary>
	[DataContract]
	[DebuggerDisplay( "Event id:{EventId}; Time:{EventTime}; Type:'{EventType}'" )]
	public class AccessesLogEvent : BaseLogEvent
	{
	}
}
