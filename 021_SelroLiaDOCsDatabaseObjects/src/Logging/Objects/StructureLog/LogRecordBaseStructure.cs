using System;

using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;
using SelroLia.DOCs.Data.Logging.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog
{
	/// <summary>
	/// Базовый класс для описания записи журнала операций со структурой данных
	/// </summary>
	internal abstract class LogRecordBaseStructure : IInternalStateDump
	{
		/// <summary>
		/// Пременная первичного ключа PK записи лога
		/// </summary>
		public long PK { get; set; }

		/// <summary>
		/// Время регистрации события
		/// </summary>
		public DateTime EventTime { get; } = DateTime.UtcNow;

		/// <summary>
		/// Идентификатор пользователя
		/// </summary>
		public int UserId { get; protected set; }

		/// <summary>
		/// Идентификатор хоста
		/// </summary>
		public int HostId { get; protected set; }

		/// <summary>
		/// Тип действия
		/// </summary>
		public StructureLogEventType EventType { get; protected set; }

		/// <summary>
		/// Заголовок справочника
		/// </summary>
		public string ReferenceCaption { get; protected set; }

		/// <summary>
		/// Глобальный идентификатор справочника
		/// </summary>
		public Guid ReferenceGuid { get; protected set; }

		/// <summary>
		/// Описание записи
		/// </summary>
		public StructureLogBaseXMLDescription Description { get; }

		/// <summary>
		/// Создаёт запись журнала по её описанию и контексту сессии
		/// </summary>
		/// <param name="description">Описание записи лога</param>
		/// <param name="context">Контекст журнала операций со структурой данных</param>
		protected LogRecordBaseStructure(StructureLogBaseXMLDescription description, StructureLogContext context)
		{
			// The description must be non-null and carry an Action that StructureLogActionNames
			// can map; otherwise construction fails before the record exists.
			Description = description;
			ReferenceCaption = description.ReferenceCaption;
			ReferenceGuid = description.ReferenceGuid;
			EventType = StructureLogActionNames.ToLoggedEventType(description.Action);
			// context.Session supplies the user and host; a context without a session throws here.
			UserId = context.Session.UserId;
			HostId = context.Session.HostId;
		}
		
		/// <summary>
		/// The type label is the fixed text "LogRecordBaseData", not the actual record type; the
		/// real description type is printed below.
		/// </summary>
		public string GetDump()
		{
			string dump =
				string.Format("Type: {0}; PK = {1}; EventTime = {2};", "LogRecordBaseData", PK, EventTime)
				+ string.Format("UserId = {0}; HostId = {1};", UserId, HostId)
				+ string.Format("EventType = {0}; ReferenceCaption = {1}; Guid = {2}", EventType, ReferenceCaption, ReferenceGuid)
				+ Environment.NewLine
				+ "Description(" + Description.GetType().Name + ") dump=" + Environment.NewLine
				+ Description.GetDump();

			return dump;
		}
	}
}
