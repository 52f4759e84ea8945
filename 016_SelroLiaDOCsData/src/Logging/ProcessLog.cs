/*
 * Models process log records in two layers. ProcessResultLog holds an id, the task, an optional
 * end date and a result. ProcessLog adds the start date, the process, action, procedure, state and
 * transition ids, the event, and thread and task counts. The KnownType entry lets a ProcessLog be
 * sent where a ProcessResultLog is declared.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data.Logging
{
	[DataContract]
	[KnownType(typeof(ProcessLog))]
	public class ProcessResultLog
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual long Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual Guid Task { get; set; }

		/// <summary>
		/// Nullable, so an entry can have no end date; StartDate on the derived class is not
		/// nullable.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual DateTime? EndDate { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string Result { get; set; }
	}

	[DataContract]
	public class ProcessLog : ProcessResultLog
	{
		/// <summary>
		/// Guid.Empty ids and zero counts equal their defaults, so with EmitDefaultValue false they
		/// are left out when serialized.
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual DateTime StartDate { get; set; }

		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual Guid Process { get; set; }

		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual Guid MainProcess { get; set; }

		[DataMember(Order = 103, EmitDefaultValue = false)]
		public virtual Guid ActiveAction { get; set; }

		[DataMember(Order = 104, EmitDefaultValue = false)]
		public virtual Guid ParentActiveAction { get; set; }

		[DataMember(Order = 105, EmitDefaultValue = false)]
		public virtual Guid Procedure { get; set; }

		[DataMember(Order = 106, EmitDefaultValue = false)]
		public virtual Guid State { get; set; }

		[DataMember(Order = 107, EmitDefaultValue = false)]
		public virtual Guid Transition { get; set; }

		[DataMember(Order = 108, EmitDefaultValue = false)]
		public virtual ProcessTaskEvent Event { get; set; }

		[DataMember(Order = 109, EmitDefaultValue = false)]
		public virtual Int32 ThreadId { get; set; }

		[DataMember(Order = 110, EmitDefaultValue = false)]
		public virtual Int32 ThreadCount { get; set; }

		[DataMember(Order = 111, EmitDefaultValue = false)]
		public virtual Int32 TaskCount { get; set; }
	}
}
