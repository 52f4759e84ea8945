/*
 * Update-log record that extends BaseLogEvent with event type, application, database and contract
 * versions, a result and a comment.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.UpdatesLog
{
	[DataContract]
	public class UpdatesLogEvent : BaseLogEvent
	{
		public UpdatesLogEvent()
		{
			// This is set in the constructor so each new instance starts tagged as an updates-log
			// record.
			EventSource = LogEventSource.UpdatesLog;
		}

		#region Свойства

		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual UpdatesLogEventType EventType { get; set; }

		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual string AppVersion { get; set; }

		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual string PrevDBVersion { get; set; }

		[DataMember(Order = 103, EmitDefaultValue = false)]
		public virtual string DBVersion { get; set; }

		[DataMember(Order = 104, EmitDefaultValue = false)]
		public virtual string ContractVersion { get; set; }

		/// <summary>
		/// With EmitDefaultValue false, a Result equal to the enum's default value is left out when
		/// serialized.
		/// </summary>
		[DataMember(Order = 105, EmitDefaultValue = false)]
		public virtual UpdatesLogEventResult Result { get; set; }

		[DataMember(Order = 106, EmitDefaultValue = false)]
		public virtual string Comment { get; set; }

		#endregion Свойства
	}
}
