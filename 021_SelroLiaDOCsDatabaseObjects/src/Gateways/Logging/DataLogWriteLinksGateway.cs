/*
 * Writes audit entries for the creation, change and deletion of hierarchy links between reference
 * objects. Each public method returns at once when the master group has logging turned off or no
 * link list is given. Otherwise it resolves each link's parent and child objects and builds a log
 * context through GetObjectsAndContext, dropping links whose objects cannot be found. It then
 * passes the collected entries to a new DataLoggerLinks in a single call. Updates are logged only
 * for links that also have a previous version, and they are tagged with the hierarchy group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
    /// <inheritdoc />
    internal class DataLogWriteLinksGateway : Gateway
    {
        /// <summary>
        /// Порождающая группа
        /// </summary>
        public ParameterGroup MasterGroup { get; }

        /// <summary>
        /// Группа иерархических связей
        /// </summary>
        public ParameterGroup HierarchyGroup { get; }

        /// <summary>
        /// Создает экземпляр класса
        /// </summary>
        /// <param name="gateway">Шлюз</param>
        /// <param name="masterGroup">Порождающая группа</param>
        /// <param name="hierarchyGroup">Группа иерархических связей</param>
        public DataLogWriteLinksGateway(Gateway gateway, 
            ParameterGroup masterGroup, ParameterGroup hierarchyGroup) : base(gateway)
        {
            // Both groups are required because every logging method reads MasterGroup.LogData, and
            // updates attach HierarchyGroup to each entry.
            MasterGroup = masterGroup ?? throw new ArgumentNullException(nameof(masterGroup));
            HierarchyGroup = hierarchyGroup ?? throw new ArgumentNullException(nameof(hierarchyGroup));
        }

        /// <summary>
        /// Логгирует события создания иерархических ссылок
        /// </summary>
        /// <param name="links">Список иерархических ссылок</param>
        /// <param name="linkedObjectsData">Коллекция объектов для иерархических связей</param>
        /// <param name="groups">Коллекция групп параметров</param>
        public void LogCreateLinks(List<HierarchyLinkData> links, ReferenceDataObjectCollection linkedObjectsData, ParameterGroupCollection groups)
        {
            // Returning here skips building any logger. An empty list still goes through and
            // reaches the logger as zero entries.
            if (!MasterGroup.LogData || links == null)
                return;

            // The capacity is only an upper bound, since links whose parent or child is missing
            // are not added.
            var logLinks = new List<(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject, HierarchyLinkData link)>(links.Count);
            foreach (HierarchyLinkData link in links)
            {
                DataLogContext context = GetObjectsAndContext(
                    link, linkedObjectsData, groups, out ReferenceDataObject parentObject, out ReferenceDataObject childObject);
                // A null context means the parent or the child of this link is not in
                // linkedObjectsData.
                if (context == null)
                    continue;
                logLinks.Add((context, parentObject, childObject, link));
            }

            // All collected links go to the logger in one batch call rather than one call per
            // link.
            DataLoggerLinks logger = new DataLoggerLinks();
            logger.LogEventCreateLinks(logLinks);
        }

        /// <summary>
        /// Логгирует события изменения иерархических ссылок
        /// </summary>
        /// <param name="prevLinks">Список старых иерархических ссылок</param>
        /// <param name="links">Список иерархических ссылок</param>
        /// <param name="linkedObjectsData">Коллекция объектов для иерархических связей</param>
        /// <param name="groups">Коллекция групп параметров</param>
        public void LogUpdateLinks(Dictionary<Guid, HierarchyLinkData> prevLinks, List<HierarchyLinkData> links, ReferenceDataObjectCollection linkedObjectsData, ParameterGroupCollection groups)
        {
            if (!MasterGroup.LogData || links == null)
                return;

            // Each entry carries the old and new link, so the logger can compare them, together
            // with the hierarchy group.
            var logLinks = new List<(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject, HierarchyLinkData oldLink, HierarchyLinkData newLink, ParameterGroup group)>(links.Count);
            foreach (HierarchyLinkData link in links)
            {
                DataLogContext context = GetObjectsAndContext(
                    link, linkedObjectsData, groups, out ReferenceDataObject parentObject, out ReferenceDataObject childObject);

                // The previous state is looked up by the link's Guid, and a link without a
                // previous entry is not logged. For example, if three links are passed and
                // prevLinks holds the Guids of two of them, at most two entries are produced.
                // Fewer are produced if their objects are missing.
                if (prevLinks.TryGetValue(link.Guid, out HierarchyLinkData oldLink) &&
                    context != null)
                    logLinks.Add((context, parentObject, childObject, oldLink, link, HierarchyGroup));
            }

            DataLoggerLinks logger = new DataLoggerLinks();
            logger.LogEventUpdateLinks(logLinks);
        }

        /// <summary>
        /// Логгирует события удалении иерархических ссылок
        /// </summary>
        /// <param name="links">Список иерархических ссылок</param>
        /// <param name="linkedObjectsData">Коллекция объектов для иерархических связей</param>
        /// <param name="groups">Коллекция групп параметров</param>
        public void LogDeleteLinks(List<HierarchyLinkData> links, ReferenceDataObjectCollection linkedObjectsData, ParameterGroupCollection groups)
        {
            if (!MasterGroup.LogData || links == null)
                return;

            var logLinks = new List<(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject, HierarchyLinkData link)>(links.Count);
            foreach (HierarchyLinkData link in links)
            {
                // The lookup runs in the same way as for creation, and the resolved objects come
                // from the out parameters.
                DataLogContext context = GetObjectsAndContext(
                                    link, linkedObjectsData, groups, out ReferenceDataObject parentObject, out ReferenceDataObject childObject);
                if(context != null)
                    logLinks.Add((context, parentObject, childObject, link));
            }

            DataLoggerLinks logger = new DataLoggerLinks();
            logger.LogEventDeleteLinks(logLinks);
        }

        /// <summary>
        /// Resolves a link's parent (by ParentId) and child (by ObjectId) against the objects'
        /// Key.Id and builds the context used to log it. It returns null when either object is
        /// missing, and the out values should then be ignored. A new session wrapper and parameter
        /// group wrapper are built for every link.
        /// </summary>
        private DataLogContext GetObjectsAndContext(
            HierarchyLinkData link, ReferenceDataObjectCollection linkedObjectsData, ParameterGroupCollection groups,
            out ReferenceDataObject parentObject, out ReferenceDataObject childObject)
        {
            LogSession session = new LogSession(Session);
            DataLogParameterGroup group = new DataLogParameterGroup(MasterGroup, groups);
            parentObject = linkedObjectsData.Find(ro => ro.Key.Id == link.ParentId);
            childObject = linkedObjectsData.Find(ro => ro.Key.Id == link.ObjectId);
            if (parentObject == null || childObject == null) return null;
            // The logged class is taken from the parent object's ClassId, not the child's, and is
            // fetched from or added to ClassesCache.
            LogClassObject logClassObj = new LogClassObject(ClassesCache.GetOrAdd(parentObject.ClassId));

            // The context bundles the group, the parent's class and the session with the gateway's
            // date-time and event-id providers, which supply each event's time and identifier.
            return new DataLogContext(group, logClassObj, session, ObjectActionDateTimeProvider, EventGuidProvider);

        }
    }
}
