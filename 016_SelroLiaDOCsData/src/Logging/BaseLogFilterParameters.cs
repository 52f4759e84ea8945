/*
 * Carries the shared criteria for log filter parameters: a date range plus user and host lists,
 * with ten KnownType subclasses for specific logs.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Data.Logging.DataLog;
using SelroLia.DOCs.Data.Logging.SystemLog;
using SelroLia.DOCs.Data.Logging.StructureLog;
using SelroLia.DOCs.Data.Logging.UpdatesLog;
using SelroLia.DOCs.Data.Logging.StagesLog;
using SelroLia.DOCs.Data.Logging.MacroRunLog;
using SelroLia.DOCs.Data.Logging.DownloadsLog;
using SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Data.Logging.Import;

namespace SelroLia.DOCs.Data.Logging
{
	[DataContract]
	[KnownType(typeof(AccessesLogFilterParameters))]
	[KnownType(typeof(DataLogFilterParameters))]
	[KnownType(typeof(SessionLogFilterParameters))]
	[KnownType(typeof(StructureLogFilterParameters))]
	[KnownType(typeof(SystemLogFilterParameters))]
	[KnownType(typeof(UpdatesLogFilterParameters))]
	[KnownType(typeof(StagesLogFilterParameters))]
	[KnownType(typeof(MacroRunLogFilterParameters))]
	[KnownType(typeof(DownloadsLogFilterParameters))]
	[KnownType(typeof(ImportDataLogFilterParameters))]
	public class BaseLogFilterParameters
	{
		/// <summary>
		/// DateMin and DateMax each read DateTime.UtcNow when the object is built, so an untouched
		/// instance spans only the moment of its creation.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual DateTime DateMin { get; set; } = DateTime.UtcNow;

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual DateTime DateMax { get; set; } = DateTime.UtcNow;

		/// <summary>
		/// Users and Hosts start as empty arrays, not null, so callers can enumerate them without a
		/// null check; being non-null, they are still written out when serialized.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string[] Users { get; set; } = Array.Empty<string>();

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string[] Hosts { get; set; } = Array.Empty<string>();
	}
}
