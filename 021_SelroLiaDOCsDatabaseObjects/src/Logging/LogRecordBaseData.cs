using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data.Logging;
using DataLog = SelroLia.DOCs.Data.Logging.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Базовая запись журнала
    /// </summary>
    public abstract class LogRecordBaseData : IInternalStateDump
    {
        /// <summary>
        /// Fills the fields shared by all journal records. Time and event identifier come from the
        /// context providers, so callers can supply them. Action, session and reference object must
        /// not be null.
        /// </summary>
        protected LogRecordBaseData(Guid objectGuid, DataLogBaseXMLDescription description, DataLogContext context)
        {
            Description = description;
            // EventType comes from the description action by default; child-side link records
            // overwrite it afterwards.
            EventType = DataLogActionNames.ToLoggedEventType(description.Action);
            ObjectGuid = objectGuid;
            // Event time is stored in UTC.
            EventTime = context.DateTimeProvider.GetDateTimeUtcNow();
            EventGuid = context.EventGuidProvider.GetEventGuid();
            UserId = context.Session.UserId;
            HostId = context.Session.HostId;
            // The reference object name is cut to 255 characters with an ellipsis so it fits the
            // journal name column.
            Name = description.ReferenceObject.Name.TrimStringWithEllipsis(255, "…");
            Action = description.Action;
            Guid = objectGuid;
        }

        /// <summary>
        /// Records of the LogData table (LogRecordAddData, LogRecordUpdateData, LogRecordDeleteData):
        /// they set user, host, object Guid and action themselves and keep their own description.
        /// </summary>
        protected LogRecordBaseData(ObjectBaseDescription description)
        {
            EventTime = DateTime.UtcNow;
            EventGuid = System.Guid.NewGuid();
            Name = description.Name.TrimStringWithEllipsis(255, "…");
        }

        /// <summary>
        /// Action name written to the LogData table (CREATE, UPDATE, DELETE...).
        /// </summary>
        public string Action { get; protected set; }

        /// <summary>
        /// Guid of the object, as the LogData table stores it.
        /// </summary>
        public Guid Guid { get; protected set; }

        public DataLog.DataLogEventType EventType { get; protected set; }

        public DataLogBaseXMLDescription Description { get; }

        public Guid EventGuid { get; }
        public DateTime EventTime { get; }
        public int HostId { get; protected set; }
        public string Name { get; protected set; }
        public Guid ObjectGuid { get; }
        /// <summary>
        /// PK is the only writable identity field and is assigned after construction.
        /// </summary>
        public int PK { get; set; }
        public int UserId { get; protected set; }

        /// <summary>
        /// Builds a text dump of the record fields and the full description for diagnostics.
        /// </summary>
        public virtual string GetDump()
        {
            string dump =
                $"Type: {GetType().Name};" +
                $"PK = {PK};" +
                $"EventTime = {EventTime}; EventGuid = {EventGuid};" +
                $"UserId = {UserId}; HostId = {HostId};" +
                $"EventType = {EventType}; Name = {Name}; Guid = {ObjectGuid}";

            // The description dump goes on its own lines after its concrete type name.
            if (Description != null)
                dump += Environment.NewLine + "Description(" + Description.GetType().Name + ")=" +
                        Environment.NewLine + Description.GetDump();

            return dump;
        }

        /// <summary>
        /// Подготовить запись к сохранению
        /// </summary>
        public virtual void PrepareToSave()
        {
        }
    }
}
