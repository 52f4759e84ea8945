using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.Import
{
	/// <summary>
	/// Класс, описывающий запись журнала о событиях импорта данных
	/// </summary>
	[DataContract]
	public class ImportDataLogEventObject
	{
		/// <summary>
		/// Тип события
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual ImportDataLogEventType EventType { get; set; }

		/// <summary>
		/// Идентификатор машины
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int HostId { get; set; }

		/// <summary>
		/// Идентификатор пользователя
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual int UserId { get; set; }

		/// <summary>
		/// Пользователь
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual string User { get; set; }

		/// <summary>
		/// Наименование файла
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual string FileName { get; set; }

		/// <summary>
		/// Идентификатор объекта группы
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual int GroupId { get; set; }

		/// <summary>
		/// Импортируемые объекты
		/// </summary>
		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual string ImportedObjects { get; set; }

		/// <summary>
		/// Текст ошибки
		/// </summary>
		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual string ErrorText { get; set; }

		/// <summary>
		/// Стек ошибки
		/// </summary>
		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual string ErrorStack { get; set; }
	}
}
