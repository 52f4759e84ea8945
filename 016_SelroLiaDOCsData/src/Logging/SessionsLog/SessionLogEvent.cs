using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.SessionsLog
{
	/// <summary>
	/// Класс, описывающий запись журнала событий "Сессии"
	/// </summary>
	[DataContract]
	[DebuggerDisplay("Event id:{EventId}; Time:{EventTime}; Type:'{EventType}'; User:{User}; Host:{Host}; Config:'{Configuration}'")]
	public class SessionLogEvent : CommonLogEvent
	{
		/// <summary>
		/// Constructor tags the event with the sessions journal source.
		/// </summary>
		public SessionLogEvent()
		{
			EventSource = LogEventSource.SessionsLog;
		}

		#region Свойства

		/// <summary>
		/// Тип события
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual SessionLogEventType EventType { get; set; }

		/// <summary>
		/// Идентификатор конфигурации
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual string Configuration { get; set; }

		#endregion Свойства
	}
}
