using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.StructureLog
{
	/// <summary>
	/// Класс, описывающий запись журнала событий "Структура"
	/// </summary>
	[DataContract]
	[DebuggerDisplay("Event id:{EventId}; Reference name: '{ReferenceCaption}'; Event type:'{EventType}'; Time: {EventTime}")]
	public class StructureLogEvent : CommonLogEvent
	{
		/// <summary>
		/// An empty ReferenceGuid is not emitted, because EmitDefaultValue is false.
		/// </summary>
		public StructureLogEvent()
		{
			// Set in the constructor so a freshly built event always carries the structure journal
			// source.
			EventSource = LogEventSource.StructureLog;
		}

		#region Свойства

		/// <summary>
		/// Название справочника
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual string ReferenceCaption { get; set; }

		/// <summary>
		/// Идентификатор справочника
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual Guid ReferenceGuid { get; set; }

		/// <summary>
		/// Тип события
		/// </summary>
		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual StructureLogEventType EventType { get; set; }

		#endregion Свойства
	}
}
