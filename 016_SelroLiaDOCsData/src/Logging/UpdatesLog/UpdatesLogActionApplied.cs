using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.UpdatesLog
{
	/// <summary>
	/// Объект таблицы, содержащей информацию о примененных обновлениях в журнале обновлений
	/// </summary>
	[DataContract]
	public class UpdatesLogActionApplied
	{
		/// <summary>
		/// Идентификатор события в журнале обновлений
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int EventId { get; set; }

		/// <summary>
		/// Идентификатор изменения
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int UpdatesHistoryId { get; set; }

		/// <summary>
		/// Идентификатор компонента обновления
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual Guid UpdateActionGuid { get; set; }

		/// <summary>
		/// Дата применения компонента обновления
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual DateTime ApplyDate { get; set; }

		/// <summary>
		/// Название компонента обновления
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual string UpdateName { get; set; }

		/// <summary>
		/// Комментарий к компоненту обновления
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual string UpdateComment { get; set; }
	}
}
