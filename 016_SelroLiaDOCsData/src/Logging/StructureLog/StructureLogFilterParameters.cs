using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.StructureLog
{
	/// <summary>
	/// Класс, содержащий фильтры для всех типов событий в журнале событий "Структура"
	/// </summary>
	[DataContract]
	public class StructureLogFilterParameters : BaseLogFilterParameters
	{
		/// <summary>
		/// Фильтрация по названиям справочников
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual string[] ReferenceCaptions { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Фильтрация по идентификаторам справочников
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual Guid[] ReferenceGuids { get; set; } = Array.Empty<Guid>();
	}
}
