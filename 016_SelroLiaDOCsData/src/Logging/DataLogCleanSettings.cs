using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging
{
	/// <summary>
	/// Clean settings narrowed to a single file's data log.
	/// </summary>
	[DataContract]
	public class DataLogCleanSettings : LogCleanSettings
	{
		/// <summary>
		/// Использовать при создании текущие дату и три, вычитанные из базы.
		/// Этот конструктор должен быть единственным для этого класса.
		/// </summary>
		/// <param name="dateFrom">Начальная дата периода.</param>
		/// <param name="dateTo">Конечная дата периода.</param>
		public DataLogCleanSettings(DateTime dateFrom, DateTime dateTo, int referenceId)
			: base(dateFrom, dateTo)
		{
			// Data member order 100 keeps the subclass members after the base members 1 and 2.
			ReferenceId = referenceId;
		}

		/// <summary>
		/// Идентификатор файла, записи из журнала которого должны быть очищены,
		/// или <see cref="SelroLia.DOCs.Data.Reference.InvalidId"/>, если все записи.
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual Int32 ReferenceId { get; set; }
	}
}
