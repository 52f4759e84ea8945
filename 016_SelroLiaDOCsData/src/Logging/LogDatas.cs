/*
 * Data contracts for a logged-event feature. They cover a base event record, the change details of
 * one event, a query filter, the user and host choices a filter can use, and references with their
 * logging settings. They are property bags with no behavior. Zero, null and default values are
 * left out of the serialized form.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging
{
    [DataContract]
    [DebuggerDisplay("Id:{EventId}; Name: {ObjectName}; Event type:{EventType}; Time: {EventTime}")]
    public class LoggedEventBase
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual long EventId { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual DateTime EventTime { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual string User { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual string Host { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual string ObjectName { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual LoggedEventType EventType { get; set; }
    }

    [DataContract]
    public class LoggedEventDetailsDataChange
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual long EventId { get; set; }

        /// <summary>
        /// New instances start with an empty string rather than null. An empty string is not the
        /// default value, so it is still serialized.
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string Description { get; set; } = string.Empty;
    }

    [DataContract]
    public class LoggedEventFilter
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual DateTime? DateTimeFrom { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual DateTime? DateTimeTo { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual string UserName { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual string HostName { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual string ObjectName { get; set; }

        /// <summary>
        /// Initializers like this one and the 5000 below run only when an object is created in
        /// code. The data-contract serializer does not run constructors, so a deserialized filter
        /// without this member has null here.
        /// </summary>
        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual LoggedEventType[] EventTypes { get; set; } = new LoggedEventType[0];

        /// <summary>
        /// A new filter asks for at most 5000 records unless the caller sets another count.
        /// </summary>
        [DataMember(Order = 7, EmitDefaultValue = false)]
        public virtual int ReadNumberOfRecords { get; set; } = 5000;
    }

    [DataContract]
    public class LoggedEventFilterParameters
    {
        /// <summary>
        /// DateMin and DateMax each read the clock on their own, so on a new instance DateMax can
        /// be a tick later than DateMin.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual DateTime DateMin { get; set; } = DateTime.UtcNow;

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual DateTime DateMax { get; set; } = DateTime.UtcNow;

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual string[] Users { get; set; } = new string[0];

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual string[] Hosts { get; set; } = new string[0];
    }

    [DataContract]
    [DebuggerDisplay("Id:{Key.Id}; Name: {Name}")]
    public class LoggedReference
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual GuidKey Key { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string Name { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual bool DataLogEnabled { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual int DataLogRecordsCount { get; set; }
    }
}
