/*
 * Holds the common criteria for reading log events (a time window, a user, a host and a record
 * count) and renders them as a compact string for logs and the debugger. The KnownType list lets
 * any of the nine filter subclasses travel where this base type is declared.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text;
using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Data.Logging.CleanLogHistory;
using SelroLia.DOCs.Data.Logging.DataLog;
using SelroLia.DOCs.Data.Logging.DownloadsLog;
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Data.Logging.StagesLog;
using SelroLia.DOCs.Data.Logging.StructureLog;
using SelroLia.DOCs.Data.Logging.SystemLog;
using SelroLia.DOCs.Data.Logging.UpdatesLog;

namespace SelroLia.DOCs.Data.Logging
{
	[DebuggerDisplay("{ToLogString()}")]
	[DataContract]
	[KnownType(typeof(AccessesLogEventFilter))]
	[KnownType(typeof(DataLogEventFilter))]
	[KnownType(typeof(SessionLogEventFilter))]
	[KnownType(typeof(StructureLogEventFilter))]
	[KnownType(typeof(DownloadsLogEventFilter))]
	[KnownType(typeof(SystemLogEventFilter))]
	[KnownType(typeof(UpdatesLogEventFilter))]
	[KnownType(typeof(StagesLogEventFilter))]
	[KnownType(typeof(CleanLogHistoryFilter))]
	public class BaseLogEventFilter : IToLogString
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual DateTime? DateTimeFrom { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual DateTime? DateTimeTo { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string UserName { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string HostName { get; set; }

		/// <summary>
		/// Always starts with the record count, then appends each set criterion as ';Name:value',
		/// skipping null dates and null or empty names; for ReadNumberOfRecords -1 and UserName
		/// admin it yields "ReadNumberOfRecords:-1;UserName:'admin'".
		/// </summary>
		public string ToLogString()
		{
			StringBuilder stringBuilder = new StringBuilder(string.Format("ReadNumberOfRecords:{0}", ReadNumberOfRecords));
			if (DateTimeFrom.HasValue)
			{
				// Dates go through string.Format, so their text follows the current culture.
				stringBuilder.Append(string.Format(";DateTimeFrom:{0}", DateTimeFrom));
			}
			if (DateTimeTo.HasValue)
			{
				stringBuilder.Append(string.Format(";DateTimeTo:{0}", DateTimeTo));
			}
			if (!string.IsNullOrEmpty(UserName))
			{
				stringBuilder.Append(";UserName:'" + UserName + "'");
			}
			if (!string.IsNullOrEmpty(HostName))
			{
				stringBuilder.Append(";HostName:'" + HostName + "'");
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Starts at -1 rather than 0; with EmitDefaultValue false, only a value of 0 is left out
		/// of the serialized form.
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual int ReadNumberOfRecords { get; set; } = -1;
	}
}
