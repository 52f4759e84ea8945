using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.DownloadsLog
{
	/// <summary>
	/// Объект таблицы, содержащей информацию о типе загружаемого файла
	/// </summary>
	[DataContract]
	[DebuggerDisplay("DownloadsLogEventDetails ID = {EventId}")]
	public class DownloadsLogEventDetails
	{
		/// <summary>
		/// Идентификатор загружаемого файла
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual long EventId { get; set; }

		/// <summary>
		/// Тип загружаемого файла
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Description { get; set; } = string.Empty;
	}
}
