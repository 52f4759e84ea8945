/*
 * Extends BaseLogEvent with the user id, user name and host of the event for the four listed log
 * kinds.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Logging.DataLog;
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Data.Logging.StagesLog;
using SelroLia.DOCs.Data.Logging.StructureLog;

namespace SelroLia.DOCs.Data.Logging
{
	[DataContract]
	[KnownType(typeof(DataLogEvent))]
	[KnownType(typeof(SessionLogEvent))]
	[KnownType(typeof(StructureLogEvent))]
	[KnownType(typeof(StagesLogEvent))]
	public abstract class CommonLogEvent : BaseLogEvent
	{
		/// <summary>
		/// Order restarts at 1 here because DataMember order ranks members within one class, and
		/// base class members come first.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int UserId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string User { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Host { get; set; }
	}
}
