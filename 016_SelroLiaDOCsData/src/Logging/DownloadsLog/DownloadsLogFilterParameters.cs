using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Logging.DownloadsLog
{
	/// <summary>
	/// Фильтр параметров журнала скачиваний.
	/// </summary>
	[DataContract]
	public class DownloadsLogFilterParameters : BaseLogFilterParameters
	{
		#region Свойства
		/// <summary>
		/// Получить и задать массив адресов клиентов, для которых нужно получить параметры журнала скачиваний .
		/// Если пустой массив, то параметры будут возвращены для всех пользователей.
		/// </summary>
		[DataMember( Order = 100, EmitDefaultValue = false )]
		public virtual string[] ClientAddresses { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Получить и задать массив путей до каталогов, в которых сохраняются файлы, для которых нужно получить параметры журнала скачиваний.
		/// Если пустой массив, то параметры будут возвращены для всех файлов.
		/// </summary>
		[DataMember( Order = 101, EmitDefaultValue = false )]
		public virtual string[] LocalPaths { get; set; } = Array.Empty<string>();
		#endregion
	}
}
