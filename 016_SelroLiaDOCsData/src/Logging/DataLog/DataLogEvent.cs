using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.DataLog
{
	/// <summary>
	/// Событие журнала данных.
	/// </summary>
	[DataContract]
	[DebuggerDisplay( "Event id:{EventId}; Name: '{ObjectName}'; Event type:'{EventType}'; Time: {EventTime}" )]
	public class DataLogEvent : CommonLogEvent
	{
		#region Также автосоздание для C# WCF клиентов
		/// <summary>
		/// Конструктор.
		/// </summary>
		public DataLogEvent()
		{
			// Every instance reports the data log as its source, including those built by
			// generated WCF clients, so callers never have to set it.
			EventSource = LogEventSource.DataLog;
		}
		#endregion

		#region Свойства
		/// <summary>
		/// Название объекта.
		/// </summary>
		[DataMember( Order = 100, EmitDefaultValue = false )]
		public virtual string ObjectName { get; set; }

		/// <summary>
		/// GUID объекта.
		/// </summary>
		[DataMember( Order = 101, EmitDefaultValue = false )]
		public virtual Guid ObjectGuid { get; set; }

		/// <summary>
		/// Тип события.
		/// </summary>
		[DataMember( Order = 102, EmitDefaultValue = false )]
		public virtual DataLogEventType EventType { get; set; }
		#endregion
	}
}
