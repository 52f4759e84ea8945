using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.SystemLog
{
	/// <summary>
	/// Класс, описывающий параметры фильтрации событий для системного журнала
	/// </summary>
	[DataContract]
	public class SystemLogEventFilter : BaseLogEventFilter
	{
		/// <summary>
		/// Фильтрация по типам событий
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual SystemLogEventType[] EventTypes { get; set; } = Array.Empty<SystemLogEventType>();
	}
}
