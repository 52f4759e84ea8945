/*
 * Collects linked objects for a set of objects, keyed by object id. The parameter group tree is
 * loaded once, for the reference id of the first load setting only. Plain-link groups go to
 * StandardLinkedObjectsReader, whose dictionary becomes the result. Then, for every load setting
 * and every any-reference group, AnyReferencesLinkedObjectsReader adds one LogLinkXML to that
 * object's list. One ParameterGroupsGateway is shared by both readers.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Класс для загрузки объектов, связанных определёнными ссылками со списком заданных объектов.
    /// </summary>
    internal static class LinkedObjectsReader
    {
        /// <summary>
        /// Возвращает объекты, связанные определёнными ссылками с заданными объектами.
        /// </summary>
        /// <param name="databaseGateway">Шлюз базы данных.</param>
        /// <param name="clientSession">Сеанс клиента.</param>
        /// <param name="objectVersions">Параметры загружаемых объектов.</param>
        /// <param name="referenceObjects">Параметры загружаемых стандартных классов-ссылок.</param>
        /// <param name="objectsLoadSettings">
        /// Параметры загрузки объектов, которые необходимо прочитать.
        /// Только для специальных классов-ссылок: All-reference и Any-reference</param>
        /// <returns>коллекция всех связанных объектов.</returns>
        [NotNull]
        public static Dictionary<int, List<LogLinkXML>> GetAllLinkedObjects(
            [NotNull] DatabaseGateway databaseGateway,
            [NotNull] ClientSessionData clientSession,
            [NotNull, ItemNotNull] IEnumerable<ObjectVersion> objectVersions,
            [NotNull, ItemNotNull] ICollection<ReferenceObjectDescription> referenceObjects,
            [NotNull, ItemNotNull] ICollection<LinkedObjectsReadParameters> objectsLoadSettings)
        {
            // First throws on an empty collection. Only this setting's ReferenceId picks the tree;
            // the other settings still contribute their ObjectId and SupportDesktop.
            var linkedObjectsCriteria = objectsLoadSettings.First();

            var referencesGateway = new ParameterGroupsGateway(databaseGateway, clientSession);
            var parameterGroups = referencesGateway.GetParameterGroupTree(
                linkedObjectsCriteria.ReferenceId, LoadChildParameterGroupsMode.All, false);
            // The root is the group with MasterGroupId 0; Single throws if the tree has none or
            // several.
            var rootParameterGroupId = parameterGroups.Single(x => x.MasterGroupId == 0).Key.Id;
            var masterParameterGroupsIds = parameterGroups
                .Where(x => x.IsPlainLink)
                .TakeCollection();

            var standardReferencesLinkedObjects = StandardLinkedObjectsReader.GetAllLinkedObjects(
                databaseGateway,
                referencesGateway,
                rootParameterGroupId,
                masterParameterGroupsIds,
                objectsLoadSettings);

            // The query is lazy, so the filter over parameterGroups is evaluated again by Any and
            // by each object's inner loop.
            var anyLinkMasterParameterGroupsIds = parameterGroups.Where(x => x.LinkType == LinkType.AnyReference);
            if (anyLinkMasterParameterGroupsIds.Any())
            {
                foreach (var objectsSettings in objectsLoadSettings)
                {
                    var objectId = objectsSettings.ObjectId;
                    foreach (var linkParameter in anyLinkMasterParameterGroupsIds)
                    {
                        // The reader holds only the two gateways, so creating one per group keeps
                        // no state between calls.
                        var anyReferencesLinkedObjectsReader = new AnyReferencesLinkedObjectsReader(
                            databaseGateway, referencesGateway);
                        var linkedObjects = anyReferencesLinkedObjectsReader.GetLinkedObjects(objectsSettings, linkParameter);
                        if (linkedObjects is null)
                        {
                            continue;
                        }

                        // An object with no standard links gets a new list here, so it still
                        // appears in the result. Each any-reference group adds one entry, even
                        // when its LinkedObjects list is empty.
                        if (!standardReferencesLinkedObjects.TryGetValue(objectId, out var existingObjectsLinks))
                        {
                            existingObjectsLinks = new List<LogLinkXML>();
                            standardReferencesLinkedObjects.Add(objectId, existingObjectsLinks);
                        }

                        existingObjectsLinks.Add(linkedObjects);
                    }
                }
            }

            return standardReferencesLinkedObjects;
        }
    }
}
