using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data.Logging
{
	/// <summary>
	/// Load settings narrowed to one file's data log.
	/// </summary>
	[DataContract]
	public class DataLogLoadSettings : LogLoadSettings
	{
		public DataLogLoadSettings()
		{
		}

		/// <param name="referenceId">Идентификатор файла (на котором логируется событие).</param>
		/// <param name="count">Максимальное количество записей в журнале.</param>
		/// <param name="filter">Фильтр для отбора записей журнала.</param>
		public DataLogLoadSettings(Int32 referenceId, Int32 count, LoadSettingsFilter filter)
			: base(count, filter)
		{
			// Offset and Fields are left at their defaults and must be set separately.
			ReferenceId = referenceId;
		}

		/// <summary>
		/// Идентификатор файла, записи из журнала которого нужно прочитать.
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual Int32 ReferenceId { get; set; }
	}
}
