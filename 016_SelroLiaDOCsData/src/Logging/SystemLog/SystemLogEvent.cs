using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.SystemLog
{
	/// <summary>
	/// Класс, описывающий запись журнала событий "Системный журнал"
	/// </summary>
	[DataContract]
	public class SystemLogEvent : BaseLogEvent
	{
		public SystemLogEvent()
		{
			// Fixes the journal source at construction; a later assignment can still overwrite it.
			EventSource = LogEventSource.SystemLog;
		}

		#region Свойства

		/// <summary>
		/// Тип события
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual SystemLogEventType EventType { get; set; }

		#endregion Свойства
	}
}
