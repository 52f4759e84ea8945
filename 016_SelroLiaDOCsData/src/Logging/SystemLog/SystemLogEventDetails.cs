using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.SystemLog
{
	/// <summary>
	/// Объект таблицы, содержащей информацию об событиях в системном журнале
	/// </summary>
	[DataContract]
	public class SystemLogEventDetails
	{
		/// <summary>
		/// Идентификатор события в системном журнале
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
