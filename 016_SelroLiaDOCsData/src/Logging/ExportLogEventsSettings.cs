/*
 * Describes a log export request: an optional time window, the log sources and referenced objects
 * to include, and a file name on the server.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data.Logging
{
	[DataContract]
	public class ExportLogEventsSettings
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual DateTime? DateTimeFrom { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual DateTime? DateTimeTo { get; set; }

		/// <summary>
		/// Starts as a one-element array holding the enum's default value, not as an empty array.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual LogEventSource[] Sources { get; set; } = new LogEventSource[1];

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual Guid[] ReferenceGuids { get; set; } = Array.Empty<Guid>();

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual string ServerFullFileName { get; set; }
	}
}
