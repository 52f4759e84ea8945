using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Logging.WebServices;

namespace SelroLia.DOCs.Data.Logging.MacroRunLog
{
	/// <summary>
	/// Класс, содержащий фильтры для всех типов событий в журнале журнал выполнения макросов бизнес-процессов (расширений)
	/// </summary>
	[DataContract]
	public class MacroRunLogFilterParameters : BaseLogFilterParameters
	{
		/// <summary>
		/// Фильтрация по наименованию макроса
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual string[] MacroNames { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Фильтрация по идентификатору макроса
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual int[] MacroIds { get; set; } = Array.Empty<int>();
	}
}
