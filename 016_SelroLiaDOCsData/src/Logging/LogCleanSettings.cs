using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging
{
	/// <summary>
	/// Subclasses must be listed as KnownType to be sent as LogCleanSettings.
	/// </summary>
	[DataContract]
	[KnownType(typeof(DataLogCleanSettings))]
	public class LogCleanSettings
	{
		/// <param name="dateFrom"><see cref="DateFrom"/></param>
		/// <param name="dateTo"><see cref="DateTo"/></param>
		public LogCleanSettings(DateTime dateFrom, DateTime dateTo)
		{
			// No parameterless constructor exists, so code must always pass the period; the
			// serializer bypasses constructors.
			DateFrom = dateFrom;
			DateTo = dateTo;
		}

		/// <summary>
		/// Начальная дата периода, записи из журнала которого нужно очистить.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual DateTime DateFrom { get; set; }

		/// <summary>
		/// Конечная дата периода, записи из журнала которого нужно очистить.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual DateTime DateTo { get; set; }
	}
}
