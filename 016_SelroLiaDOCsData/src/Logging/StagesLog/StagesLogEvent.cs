using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.StagesLog
{
	/// <summary>
	/// Класс, описывающий запись журнала событий "Журнал изменений стадий"
	/// </summary>
	[DataContract]
	[DebuggerDisplay("Event id:{EventId}; Time:{EventTime}; Type:'{EventType}'")]
	public class StagesLogEvent : CommonLogEvent
	{
		/// <summary>
		/// This constructor, unlike the other journals, does not set EventSource, so the base
		/// default stays.
		/// </summary>
		public StagesLogEvent()
		{ }
	}
}
