/*
 * Log record for deleting a link between two objects. The base constructor sets the event type
 * from the description's action and the name from the reference object. The isChildSide flag
 * decides which side the record describes. One overload also stores the link's Guid.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала удаления связи между объектами
    /// </summary>
    internal class LogRecordDeleteLink : LogRecordBaseData
    {
        /// <summary>
        /// This overload leaves LinkGuid at Guid.Empty.
        /// </summary>
        public LogRecordDeleteLink(
            Guid objectGuid,
            ObjectDeleteLinkXMLDescription description,
            DataLogContext context,
            bool isChildSide) : base(objectGuid, description, context)
        {
            // On the child side the record is logged as REMOVE_FROM_COMPOSITION and named after
            // the child object. This replaces the event type and reference name that the base
            // constructor set.
            if (isChildSide)
            {
                EventType = DataLogActionNames.ToLoggedEventType("REMOVE_FROM_COMPOSITION");
                Name = description.ChildObject.Name.TrimStringWithEllipsis(255, "…");
            }
        }

        public LogRecordDeleteLink(
            Guid objectGuid,
            Guid linkGuid,
            ObjectDeleteLinkXMLDescription description,
            DataLogContext context,
            bool isChildSide)
            : base(objectGuid, description, context)
        {
            // Set before the child-side branch, so both sides keep the link Guid.
            LinkGuid = linkGuid;

            if (isChildSide)
            {
                EventType = DataLogActionNames.ToLoggedEventType("REMOVE_FROM_COMPOSITION");
                Name = description.ChildObject.Name.TrimStringWithEllipsis(255, "…");
            }
        }

        /// <summary>
        /// Глобальный идентификатор удалённой связи
        /// </summary>
        public Guid LinkGuid { get; }
    }
}
