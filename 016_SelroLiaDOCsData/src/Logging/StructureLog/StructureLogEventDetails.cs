using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.StructureLog
{
	/// <summary>
	/// Объект таблицы, содержащей информацию об событиях в журнале событий "Структура"
	/// </summary>
	[DataContract]
	public class StructureLogEventDetails
	{
		/// <summary>
		/// Идентификатор события в журнале событий "Структура"
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual long EventId { get; set; }

		/// <summary>
		/// Информация о возникшем событии
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Description { get; set; } = string.Empty;
	}
}
