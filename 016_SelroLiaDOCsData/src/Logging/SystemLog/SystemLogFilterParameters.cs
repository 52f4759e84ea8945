using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.SystemLog
{
	/// <summary>
	/// Класс, содержащий фильтры для всех типов событий в журнале событий "Системный журнал"
	/// </summary>
	[DataContract]
	public class SystemLogFilterParameters : BaseLogFilterParameters
	{
		/// <summary>
		/// Фильтрация по типам событий
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual SystemLogEventType[] EventTypes { get; set; } = Array.Empty<SystemLogEventType>();
	}
}
