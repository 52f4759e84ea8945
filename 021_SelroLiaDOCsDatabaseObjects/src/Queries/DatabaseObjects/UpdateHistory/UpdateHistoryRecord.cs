/*
 * Carries one updates-history entry whose app, database and contract versions are fixed strings.
 * PrevDBVersion defaults to "0", which the insert builder accepts for writing the event type.
 */
using System;

using SelroLia.DOCs.Data.Logging;
using UpdatesLog = SelroLia.DOCs.Data.Logging.UpdatesLog;

namespace SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects.UpdateHistory
{
	public sealed class UpdateHistoryRecord
	{
		/// <summary>
		/// Static and settable, so every caller shares one instance.
		/// </summary>
		public static UpdateHistoryRecord InitilalVersion { get; set; }

		public readonly string AppVersion        = "18.0.3.0";
		public readonly string DBVersion         = 180003000.ToString();
		public readonly string ContractVersion   = 180003000.ToString();
		public          string PrevDBVersion     { get; set; } = "0";
		public          string Comment			 { get; set; } = "";
		public          DateTime EventTime		 { get; set; }
		public          UpdatesLog.UpdatesLogEventType   EventType		 { get; set; }
		public          int      Result			 { get; set; }
		
		/// <summary>
		/// Shallow copy; all members are strings, value types or an enum, so the copy shares no
		/// mutable state with the original.
		/// </summary>
		public UpdateHistoryRecord Clone() => (UpdateHistoryRecord) MemberwiseClone();
	}
}
