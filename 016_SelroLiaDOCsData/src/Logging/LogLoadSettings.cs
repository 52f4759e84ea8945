using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data.Logging
{
	/// <summary>
	/// Subclasses must be listed as KnownType.
	/// </summary>
	[DataContract]
	[KnownType(typeof(DataLogLoadSettings))]
	public class LogLoadSettings
	{
		public LogLoadSettings()
		{
		}

		/// <param name="count">Максимальное количество записей в журнале.</param>
		/// <param name="filter">Условие в форме дерева для поиска и сортировки записей журнала.</param>
		public LogLoadSettings(Int32 count, LoadSettingsFilter filter)
		{
			Count = count;
			Filter = filter;
		}

		/// <summary>
		/// Offset is not set by either constructor, so it stays 0 unless assigned.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Int32 Offset { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual Int32 Count { get; set; }

		/// <summary>
		/// A null filter is not emitted.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual LoadSettingsFilter Filter { get; set; }

		/// <summary>
		/// Возвращает или задает список полей, которые необходимо получить при чтении записей из журнала.
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual HashSet<String> Fields { get; set; }
	}
}
