using System;
using System.Xml.Serialization;

using JetBrains.Annotations;

using SelroLia.DOCs.Data.Logging;
using DataLog = SelroLia.DOCs.Data.Logging.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.LogSync
{
	/// <summary>
	/// Представляет собой запись события системного журнала
	/// </summary>
	[Serializable]
	[XmlRoot( "EventLogRecord" )]
	[System.Diagnostics.DebuggerDisplay( "SystemLogFileRecord: #{RecordNumber} Time={EventTime}; ReferenceGuid:{ReferenceGuid} EventType: {EventType}" )]
	public class EventLogRecord
	{
		/// <summary>
		/// Номер записи в файле
		/// </summary>
		public int RecordNumber { get; set; }

		/// <summary>
		/// Идентификатор справочника
		/// </summary>
		public Guid ReferenceGuid { get; set; }

		/// <summary>
		/// Имя справочника
		/// </summary>
		public string ReferenceName { get; set; }

		/// <summary>
		/// Дата создания записи системного журнала
		/// </summary>
		public DateTime EventTime { get; set; }

		/// <summary>
		/// Уникальный идентификатор записи
		/// </summary>
		public Guid EventGuid { get; set; }

		/// <summary>
		/// Идентификатор пользователя, выполнившего операцию
		/// </summary>
		[CanBeNull]
		public Guid UserGuid { get; set; }

		/// <summary>
		/// Идентификатор компьютера, с которого была выполнена операция
		/// </summary>
		public int HostId { get; set; }

		/// <summary>
		/// Событие
		/// </summary>
		public DataLog.DataLogEventType EventType { get; set; }

		/// <summary>
		/// Идентификатор объекта
		/// </summary>
		[CanBeNull]
		public Guid ObjectGuid { get; set; }
		
		/// <summary>
		/// Комментарий записи
		/// </summary>
		[CanBeNull]
		public string Description { get; set; }
	}
}
