using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.SessionsLog
{
	/// <summary>
	/// Класс, содержащий фильтры для всех типов событий в журнале событий "Сессии"
	/// </summary>
	[DataContract]

	public class SessionLogFilterParameters : BaseLogFilterParameters
	{
		/// <summary>
		/// Фильтрация по названиям конфигураций
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual string[] Configurations { get; set; } = Array.Empty<string>();
	}
}
