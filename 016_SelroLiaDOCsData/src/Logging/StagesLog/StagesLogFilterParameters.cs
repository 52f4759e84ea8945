using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.StagesLog
{
	/// <summary>
	/// Класс, содержащий фильтры для всех типов событий в журнале событий "Журнал изменений стадий"
	/// </summary>
	[DataContract]
	public class StagesLogFilterParameters : BaseLogFilterParameters
	{
		/// <summary>
		/// Фильтрация по наименованиям стадии
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual string[] Stages { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Фильтрация по наименованиям схемы для стадий
		/// </summary>
		[DataMember(Order = 110, EmitDefaultValue = false)]
		public virtual string[] SchemesStages { get; set; } = Array.Empty<string>();
	}
}
