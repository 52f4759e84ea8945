using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.MacroRunLog
{
	/// <summary>
	/// Класс, описывающий запись журнала выполнения макросов бизнес-процессов (расширений)
	/// </summary>
	[DataContract]
	public class MacroRunLogEventObject
	{
		/// <summary>
		/// Тип события
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual MacroRunLogEventType EventType { get; set; }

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
		/// Order 3 is not used, so User follows UserId directly in the serialized order.
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual string User { get; set; }

		/// <summary>
		/// Идентификатор макроса
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual int MacroId { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual string MacroName { get; set; }

		/// <summary>
		/// Версия макроса
		/// </summary>
		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual int MacroVersion { get; set; }

		/// <summary>
		/// MethodName, like every text member here, is left out of the output when null.
		/// </summary>
		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual string MethodName { get; set; }

		/// <summary>
		/// Время запуска процедуры
		/// </summary>
		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual DateTime StartTime { get; set; }

		/// <summary>
		/// Время окончания или выполнения процедуры, в зависимости от типа события
		/// </summary>
		[DataMember(Order = 11, EmitDefaultValue = false)]
		public virtual DateTime EndTime { get; set; }

		/// <summary>
		/// Длительность выполнения процедуры в миллисекундах
		/// </summary>
		[DataMember(Order = 12, EmitDefaultValue = false)]
		public virtual long Duration { get; set; }

		/// <summary>
		/// Error text is left out when null, so a successful run carries no such member.
		/// </summary>
		[DataMember(Order = 13, EmitDefaultValue = false)]
		public virtual string ErrorText { get; set; }
	}
}
