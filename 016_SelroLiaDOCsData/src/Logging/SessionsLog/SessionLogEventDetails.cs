using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.SessionsLog
{
	/// <summary>
	/// Объект таблицы, содержащей информацию об событиях в журнале событий "Сессии"
	/// </summary>
	[DataContract]
	[DebuggerDisplay("SessionLogEventDetails ID = {EventId}")]
	public class SessionLogEventDetails
	{
		/// <summary>
		/// Идентификатор события в журнале событий "Сессии"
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
