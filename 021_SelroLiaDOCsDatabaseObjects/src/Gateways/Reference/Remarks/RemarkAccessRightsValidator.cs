/*
 * Checks whether the session may edit remarks on the reference objects a remark is attached to,
 * both when a remark is updated and when a new attachment record is created. The update path joins
 * the remark, link and dependency groups to get pairs of reference guid and object guid; the
 * create path takes one pair from the new record's parameters. Both hand the pairs to CheckAccess,
 * which resolves them to integer ids in one union query and throws a fault on the first object
 * where remark editing is denied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Remarks
{
    /// <summary>
    /// Класс занимается проверкой прав для связей примечаний.
    /// </summary>
    internal static class RemarkAccessRightsValidator
    {
        /// <summary>
        /// Алиас для таблицы "Связи для примечаний".
        /// </summary>
        private const string _dependencyRemarkAlias = "dr";

        /// <summary>
        /// Алиас для таблицы связи с примечанием.
        /// </summary>
        private const string _linkToRemarkAlias = "lr";

        /// <summary>
        /// Алиас для таблицы "Примечания".
        /// </summary>
        private const string _remarkAlias = "rm";

        /// <summary>
        /// Имя поля "Справочник".
        /// </summary>
        private const string _referenceField = "Spravochnik";

        /// <summary>
        /// Имя поля "Объект справочника".
        /// </summary>
        private const string _referenceObjectField = "Obekt_spravochnika";

        /// <summary>
        /// Проверяет доступность на обновление для объектов, на которые указывают связи для примечаний.
        /// </summary>
        /// <param name="gateway">Шлюз справочника.</param>
        /// <param name="remarkId">Id примечания.</param>
        public static void IsUpdateAccessAllowed(
            ReferenceGateway gateway,
            int remarkId)
        {
            var groupsGateway = new ParameterGroupsGateway(gateway.Database, gateway.Session);
            var referenceObjectsByReference = FindRelatedReferenceObjects(
                groupsGateway,
                remarkId);
            // A remark with no attachment records, or a missing system group, yields an empty
            // collection, and then no rights are checked at all.
            if (referenceObjectsByReference.Count == 0)
            {
                return;
            }

            CheckAccess(gateway, groupsGateway, referenceObjectsByReference);
        }

        /// <summary>
        /// Поиск связанных объектов для объекта справочника по примечанию.
        /// </summary>
        /// <param name="groupsGateway">Шлюз справочника.</param>
        /// <param name="remarkId">Id примечания.</param>
        /// <returns>Объект справочника, к которому привязано данное примечание.</returns>
        private static IReadOnlyCollection<KeyValuePair<Guid, Guid>> FindRelatedReferenceObjects(
            ParameterGroupsGateway groupsGateway,
            int remarkId)
        {
            using (new DatabaseSession(groupsGateway.Database))
            {
                var dependencyParameterGroup = groupsGateway.GetParameterGroup(
                    RemarkReferenceGuids.DependencyReference,
                    true,
                    true,
                    true,
                    true);
                // If any of the three groups cannot be loaded, an empty dictionary is returned,
                // which the caller treats as nothing to check.
                if (dependencyParameterGroup == null)
                {
                    return new Dictionary<Guid, Guid>();
                }

                var linkToRemarkParameterGroup = groupsGateway.GetParameterGroup(
                    RemarkReferenceGuids.LinkToRemark,
                    true,
                    true,
                    true,
                    true);
                if (linkToRemarkParameterGroup == null)
                {
                    return new Dictionary<Guid, Guid>();
                }

                var remarkParameterGroup = groupsGateway.GetParameterGroup(
                    RemarkReferenceGuids.RemarkReference,
                    true,
                    true,
                    true,
                    true);
                if (remarkParameterGroup == null)
                {
                    return new Dictionary<Guid, Guid>();
                }

                // The query starts from the remark group under alias rm, filtered to one remark
                // id, and reads the reference guid and object guid from the dependency group. The
                // reader maps columns 0 and 1 to the pair's key and value, so the first two
                // AddField calls must keep this order.
                var query = SelectQueryBuilder
                    .Create(remarkParameterGroup, _remarkAlias, groupsGateway.Database)
                    .AddField(_dependencyRemarkAlias, _referenceField)
                    .AddField(_dependencyRemarkAlias, _referenceObjectField)
                    .AddField(_remarkAlias, SystemFields.Id)
                    .WithTerm(_remarkAlias, SystemFields.Id, "=", remarkId);
                query
                .AddJoin(linkToRemarkParameterGroup, _linkToRemarkAlias)
                .On
                .AddTerm(_linkToRemarkAlias, LinkSystemFields.SlaveID, "=", _remarkAlias, SystemFields.Id);

                // The dependency record is reached through the link's parent object id, so a
                // remark attached to two objects gives two rows.
                query
                .AddJoin(dependencyParameterGroup, _dependencyRemarkAlias)
                .On
                .AddTerm(_linkToRemarkAlias, LinkSystemFields.ParentObjectId, "=", _dependencyRemarkAlias, SystemFields.Id);

                // One pair per attached record, so records of the same reference are all kept.
                return query.ExecuteReader(r => new KeyValuePair<Guid, Guid>(r.GetValue(0).Convert<Guid>(), r.GetValue(1).Convert<Guid>()))
                    .Where(pair => pair.Key != Guid.Empty).ToList();
            }
        }

        /// <summary>
        /// Проверяет доступность на создание.
        /// </summary>
        /// <param name="gateway">Шлюз справочника.</param>
        /// <param name="newObjectData">Параметры создаваемого объекта справочника.</param>
        public static void IsCreateAccessAllowed(
            ReferenceGateway gateway,
            ReferenceDataObject newObjectData)
        {
            var groupsGateway = new ParameterGroupsGateway(gateway.Database, gateway.Session);
            var parameterGroup =
                groupsGateway.GetParameterGroup(SystemParameterGroups.DependencyRemarks, true);

            // Both fields are looked up by their stored names; if the group lacks either one, the
            // method returns without checking.
            var referenceParameter = parameterGroup.Parameters.Find(_referenceField);
            var referenceObjectParameter = parameterGroup.Parameters.Find(_referenceObjectField);

            if (referenceObjectParameter == null || referenceParameter == null)
            {
                return;
            }

            Guid referenceGuid;
            Guid referenceObjectGuid;
            // SingleOrDefault gives null when the new object has no value for this parameter and
            // throws when it has more than one; a null or non-Guid value ends the method without a
            // check.
            object referenceObject = newObjectData.Parameters
                .SingleOrDefault(p => p.ParameterId == referenceParameter.Key.Id)?.Value;
            if (referenceObject is Guid reference)
            {
                referenceGuid = reference;
            }
            else
            {
                return;
            }

            object referenceObjectUid = newObjectData.Parameters
                .SingleOrDefault(p => p.ParameterId == referenceObjectParameter.Key.Id)?.Value;
            // The same rule holds for the object guid: without a Guid value no check is made.
            if (referenceObjectUid is Guid objectUid)
            {
                referenceObjectGuid = objectUid;
            }
            else
            {
                return;
            }

            var referenceObjectsByReference =
                new Dictionary<Guid, Guid>
                {
                    { referenceGuid, referenceObjectGuid },
                };

            CheckAccess(gateway, groupsGateway, referenceObjectsByReference);
        }

        /// <summary>
        /// Resolves each pair to the reference's integer id and the object's integer id, then asks
        /// the access gateway whether remark editing is allowed on every object found.
        /// </summary>
        private static void CheckAccess(
            ReferenceGateway gateway,
            ParameterGroupsGateway groupsGateway,
            IReadOnlyCollection<KeyValuePair<Guid, Guid>> referenceObjectsByReference)
        {
            // Maps reference id to the object ids found in it. For example, pairs (A, x), (A, y)
            // and (B, z), with A having id 5 and B id 7, give rows (5, 10), (5, 11) and (7, 20),
            // and the map {5: [10, 11], 7: [20]}.
            var result = new Dictionary<int, List<int>>();

            using (new DatabaseSession(groupsGateway.Database))
            {
                // One select per pair goes into a single union, so all objects are resolved by one
                // query.
                var union = new Union(groupsGateway.Database);
                foreach (var pair in referenceObjectsByReference)
                {
                    var parameterGroup = groupsGateway.GetParameterGroup(pair.Key, true, true, true, true);

                    var query = union.AddSelect(parameterGroup);
                    query.Top = 1;
                    // The constant ReferenceId column carries the group's integer id into each
                    // row, since the object id alone does not say which reference it came from; it
                    // must stay first and Id second, as the reader reads by position.
                    query.AddValueField(parameterGroup.Key.Id, "ReferenceId", true);
                    query.AddField(SystemFields.Id);
                    query.Where.AddTerm(SystemFields.Guid, "=", query.Escape(pair.Value));
                }

                using (var reader = union.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var referenceId = reader.GetInt32(0);
                        var objectId = reader.GetInt32(1);
                        if (result.TryGetValue(referenceId, out var list))
                        {
                            list.Add(objectId);
                        }
                        else
                        {
                            result.Add(referenceId, new List<int> { objectId });
                        }
                    }
                }
            }

            // Guids that match no object produce no rows; if none match, the call succeeds without
            // any rights check.
            if (result.Count == 0)
            {
                return;
            }

            foreach (var pair in result)
            {
                var parameterGroup = groupsGateway.GetParameterGroup(pair.Key, true, true, true);
                foreach (var id in pair.Value)
                {
                    // Checking stops at the first object where the remark editing command is
                    // denied; the out value is discarded.
                    if (!gateway.AccessGateway.IsCommandAllowed(
                        AccessCommandId.ObjectEditingRemarks,
                        parameterGroup,
                        id,
                        out _))
                    {
                        var message =
                            string.Format(Texts.NoRightsToEditRemarkObject, gateway.Group.Caption);
                        // The same formatted text, naming the caption of the gateway's own group
                        // rather than the object's reference, is passed as both fault messages.
                        throw Fault.Build(FaultType.EditingObjectRemarksDeniedError, message, message);
                    }
                }
            }
        }
    }
}
