using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.Import
{
	/// <summary>
	/// Класс, содержащий фильтры для всех типов событий в журнале об импорте данных
	/// </summary>
	[DataContract]
	public class ImportDataLogFilterParameters : BaseLogFilterParameters
	{
		/// <summary>
		/// Фильтрация по наименованию файла
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual string[] FileNames { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Фильтрация по наименованию группы
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual string[] GroupNames { get; set; } = Array.Empty<string>();
	}
}
