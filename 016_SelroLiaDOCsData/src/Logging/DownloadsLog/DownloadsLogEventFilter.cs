using System;
using System.Diagnostics;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Data.Logging.DownloadsLog
{
	/// <summary>
	/// Фильтр событий журнала скачиваний.
	/// </summary>
	[DataContract]
	[DebuggerDisplay( "{ToLogString()}" )]
	public class DownloadsLogEventFilter : BaseLogEventFilter, IToLogString
	{
		#region Свойства
		/// <summary>
		/// Идентификаторы файлов, для которых нужно вернуть события журнала скачиваний.
		/// Если идентификаторы файлов не задано, то будут возвращены события для всех файлов.
		/// </summary>
		[DataMember( Order = 101, EmitDefaultValue = false )]
		public virtual int[] FileIds { get; set; }

		/// <summary>
		/// Адреса клиентов, для которых нужно вернуть события журнала скачиваний.
		/// Если в задано пустое значение, то будут возвращены события для всех адресов клиентов.
		/// </summary>
		[DataMember( Order = 102, EmitDefaultValue = false )]
		public virtual string[] ClientAddresses { get; set; }

		/// <summary>
		/// Пути по которым сохранялись файлы, для которых нужно вернуть события журнала скачиваний.
		/// Если в задано пустое значение, то будут возвращены события независимо от пути сохранения файлов.
		/// </summary>
		[DataMember( Order = 103, EmitDefaultValue = false )]
		public virtual string[] LocalPaths { get; set; }

		/// <summary>
		/// Типы событий журнала скачиваний.
		/// Если тип события не задан, то будут возвращены все типы событий.
		/// </summary>
		[DataMember( Order = 100, EmitDefaultValue = false )]
		public virtual DownloadsLogEventType[] EventTypes { get; set; } = Array.Empty<DownloadsLogEventType>();
		#endregion
	}
}
