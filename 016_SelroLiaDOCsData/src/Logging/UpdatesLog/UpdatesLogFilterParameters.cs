using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Logging.WebServices;

namespace SelroLia.DOCs.Data.Logging.UpdatesLog
{
	/// <summary>
	/// Класс, содержащий фильтры для всех типов событий в журнале обновлений
	/// </summary>
	[DataContract]
	public class UpdatesLogFilterParameters : BaseLogFilterParameters
	{
		/// <summary>
		/// Фильтрация по версии приложения
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual string[] ApplicationVersion { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Фильтрация по версии предыдущей базы данных
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual string[] PrevDBVersion { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Фильтрация по версии базы данных
		/// </summary>
		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual string[] DBVersion { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Фильтрация по версии контракта
		/// </summary>
		[DataMember(Order = 103, EmitDefaultValue = false)]
		public virtual string[] ContractVersion { get; set; } = Array.Empty<string>();
	}
}
