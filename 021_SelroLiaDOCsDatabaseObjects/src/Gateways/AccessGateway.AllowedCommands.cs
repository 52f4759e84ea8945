/*
 * Reads access-check settings from configuration, logs denied reference changes, and decides
 * whether the current user may run a command, either on its own or on objects of a reference. The
 * IsCommandAllowed overloads normalize their arguments, resolve a reference id to its master
 * reference, and all end in the overload that takes a ParameterGroup. That overload lets
 * administrators through unless AccessRightsChecksAdmins is set, sends instance commands to the
 * source reference through GetInstancesAllowedObjects, and otherwise calls GetAllowedObjects.
 * GetAllowedObjects matches the user's access groups against the command's enabled and disabled
 * groups from AccessCache. ReloadAppConfiguration sets AccessRightsChecksAdmins as one of its
 * static flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Logging;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class AccessGateway : Gateway
    {
        #region AccessCheckAlgorithm

        /// <summary>
        /// Перезагружает значения параметров, используемых классом <see cref="AccessGateway"/>, из конфигурационного файла.
        /// </summary>
        public static void ReloadAppConfiguration(System.Reflection.Assembly assembly = null)
        {
            // Fallback for a missing or unknown AccessCheckAlgorithm value; each boolean setting
            // below also has its own default when the key is absent.
            const int DefaultAccessCheckAlgorithm = 4;

            var configManager = new ConfigurationManagerHelper(assembly);

            AccessRightsDuplicateChecks = configManager.GetBoolSetting("AccessRightsDuplicateChecks", false);
            AccessRightsChecksAdmins = configManager.GetBoolSetting("AccessRightsChecksAdmins", false);
            EnableAdditionalReferencesAccessCheck = configManager.GetBoolSetting("EnableAdditionalReferencesAccessCheck", true);
            EnableRelatedObjectsAccessCheck = configManager.GetBoolSetting("EnableRelatedObjectsAccessCheck", true);

            var accessCheckAlgorithmInt = configManager.GetInt32Setting("AccessCheckAlgorithm", DefaultAccessCheckAlgorithm);
            // Enum.IsDefined keeps an unknown integer out of the enum: for example, a configured
            // 99 that matches no AccessCheckAlgorithms member is replaced by 4.
            AccessCheckAlgorithm = (AccessCheckAlgorithms)(Enum.IsDefined(typeof(AccessCheckAlgorithms), accessCheckAlgorithmInt) ? accessCheckAlgorithmInt : DefaultAccessCheckAlgorithm);

            AccessCheckInMainQuery = configManager.GetBoolSetting("AccessCheckInMainQuery", true);

            AccessCheckLinkedReferences = configManager.GetBoolSetting("AccessCheckLinkedReferences", true);

            // The two optimization properties are read only for this algorithm; under any other
            // algorithm this method leaves them with whatever values they already had.
            if (AccessCheckAlgorithm == AccessCheckAlgorithms.UseCteAndUseExistsInCase)
            {
                SetUseCteAndUseExistsInCaseOptimization(configManager);

                // The linked-references optimization is read only when the algorithm above is
                // selected and AccessCheckLinkedReferences is also on.
                if (AccessCheckLinkedReferences)
                    SetAccessCheckLinkedReferencesOptimization(configManager);
            }

            // These two switches are written into other classes' static state, so reloading the
            // configuration also changes credential access handling and caching outside this
            // gateway.
            AccessRightsManager.CredentialAccessesEnabled = configManager.GetBoolSetting("CredentialAccessesEnabled", true);
            CredentialAccessStatesCache.Enabled = configManager.GetBoolSetting("CredentialAccessStatesCacheEnabled", true);
        }

        /// <summary>
        /// Maps the integer setting named after UseCteAndUseExistsInCaseOptimization onto the flag
        /// enum. Above 7 gives a fixed set of three flags, 1, 3 and 7 are cast directly, and every
        /// other value, including 0, 2, 4, 5, 6 and negatives, gives None.
        /// </summary>
        private static void SetUseCteAndUseExistsInCaseOptimization(ConfigurationManagerHelper configHelper)
        {
            var optimizationValue = configHelper.GetInt32Setting(nameof(UseCteAndUseExistsInCaseOptimization), 0);

            if (optimizationValue > 7)
            {
                // Для всех значений >= 8 используем одни и те же параметры оптимизации.
                UseCteAndUseExistsInCaseOptimization = AccessTermsBuilder.UseCteAndUseExistsInCaseOptimizationType.ExistsNotExists
                                                     | AccessTermsBuilder.UseCteAndUseExistsInCaseOptimizationType.OrInsteadOfCase
                                                     | AccessTermsBuilder.UseCteAndUseExistsInCaseOptimizationType.SeparateNotEnabled;
                return;
            }

            // Only these three values pass through as a flag combination; for example, 5 fails
            // this test and ends as None, not as the flags 4 and 1.
            var isBugEnabled = optimizationValue is 1 or 3 or 7;

            if (!isBugEnabled)
            {
                // По умолчанию используем старый алгоритм.
                UseCteAndUseExistsInCaseOptimization = AccessTermsBuilder.UseCteAndUseExistsInCaseOptimizationType.None;
                return;
            }

            // Reached only for 1, 3 or 7, so the cast takes the integer's bits as enum flags
            // unchanged.
            UseCteAndUseExistsInCaseOptimization = (AccessTermsBuilder.UseCteAndUseExistsInCaseOptimizationType)optimizationValue;
        }

        /// <summary>
        /// Maps the integer setting named after AccessCheckLinkedReferencesOptimization onto its
        /// flag enum. Above 3 gives temporary table plus index, 2 gives None, and any other value
        /// (0, 1, 3 or below 0) is cast directly.
        /// </summary>
        private static void SetAccessCheckLinkedReferencesOptimization(ConfigurationManagerHelper configHelper)
        {
            var optimizationValue = configHelper.GetInt32Setting(nameof(AccessCheckLinkedReferencesOptimization), 0);

            if (optimizationValue > 3)
            {
                // Если указанное значение не входит в перечисление флагов, используем временную таблицу с индексом.
                AccessCheckLinkedReferencesOptimization = AccessTermsBuilder.AccessCheckLinkedReferencesOptimizationType.UseTemporaryTable |
                                                          AccessTermsBuilder.AccessCheckLinkedReferencesOptimizationType.CreateIndexOnTemporaryTable;
                return;
            }

            // The value 2 on its own is turned into None and not cast, so index creation is never
            // selected without the temporary table. For example, 3 still reaches the cast below.
            if (optimizationValue == 2)
            {
                AccessCheckLinkedReferencesOptimization = AccessTermsBuilder.AccessCheckLinkedReferencesOptimizationType.None;
                return;
            }

            AccessCheckLinkedReferencesOptimization = (AccessTermsBuilder.AccessCheckLinkedReferencesOptimizationType)optimizationValue;
        }
        #endregion

        #region Log
        /// <summary>
        /// groupId serves both to build the ReferenceGateway and as the id whose object guid goes
        /// into the log record.
        /// </summary>
        private void LogChangeAccessDenied(int userId, int hostId, int groupId, int objectId)
        {
            var referenceGateway = new ReferenceGateway(Database, Session, groupId);
            var sourceObjectGuid = referenceGateway.GetObjectGuidById(groupId);

            var eventType = AccessesLog.AccessesLogEventType.ChangeReferenceAccessDenied;
            // A nonzero objectId means the denial concerned a single record, so the object-level
            // event type replaces the reference-level default.
            if (objectId != 0)
            {
                eventType = AccessesLog.AccessesLogEventType.ChangeReferenceObjectAccessDenied;
            }

            WriteToLog(new AccessesLogRecord(eventType, userId, hostId, sourceObjectGuid, objectId));
        }

        /// <summary>
        /// A new writer is created for each record; nothing is kept between calls.
        /// </summary>
        private static void WriteToLog(AccessesLogRecord logRecord)
        {
            var writer = new WriterAccessesLogRecord();
            writer.WriteLogRecord(logRecord);
        }
        #endregion

        /// <summary>
        /// Возвращает карту записей справочника-прав, связанных с записью исходного справочника.
        /// </summary>
        /// <param name="gateway">Шлюз к справочнику тестируемых объектов.</param>
        /// <param name="reference"><see cref="ParameterGroup"/>, хранящий права доступа к объектам <paramref name="gateway"/>.</param>
        /// <param name="objectIds">Идентификаторы записей исходного справочника.</param>
        /// <returns>Возвращает карту записей справочника-прав, связанных с записью исходного справочника.</returns>
        internal static Dictionary<int, HashSet<int>> GetAccessDependedObjectsMap(Gateway gateway, ParameterGroup reference, IReadOnlyCollection<int> objectIds)
        {
            // Maps each source object id to the ids of the rights-reference records its access
            // depends on. The initial capacity only pre-sizes the dictionary and does not limit
            // it.
            var objectIdReferenceIds = new Dictionary<int, HashSet<int>>(10000);

            // When there is no rights reference, its access is disabled, or it is not in Normal
            // status, every object depends only on itself. For example, ids {4, 9} give {4:{4},
            // 9:{9}}.
            if (reference is null ||
                !reference.IsAccessEnabled() ||
                reference.ActivityStatus != GroupActivityStatus.Normal)
            {
                objectIds.ForEach(x => objectIdReferenceIds[x] = new HashSet<int> { x });

                return objectIdReferenceIds;
            }

            switch (reference.HierarchyType)
            {
                // A flat reference has no parents to inherit rights from, so each object again
                // maps only to itself.
                case ParameterGroupHierarchyType.None:
                {
                    objectIds.ForEach(x => objectIdReferenceIds[x] = new HashSet<int> { x });
                    break;
                }
                case ParameterGroupHierarchyType.Simple:
                case ParameterGroupHierarchyType.Complex:
                {
                    // For hierarchical references the query returns (objectId, referenceId) pairs.
                    // An object with no returned rows gets no entry in the map, unlike in the
                    // branches above.
                    foreach (var (objectId, referenceId) in AccessGatewayQueries.BuildGetAccessDependedObjects(gateway, reference, objectIds).ExecuteListTuple<int, int>())
                    {
                        if (!objectIdReferenceIds.TryGetValue(objectId, out HashSet<int> reference_ids))
                        {
                            reference_ids = new HashSet<int>(capacity: 1000);
                            objectIdReferenceIds[objectId] = reference_ids;
                        }

                        // The HashSet drops repeated pairs, so a referenceId listed twice for the
                        // same object is stored once.
                        reference_ids.Add(referenceId);
                    }
                    break;
                }
                default:
                {
                    // Any hierarchy type other than the three handled ones throws; the exception
                    // message is the text "HierarchyType", not the value.
                    throw new NotSupportedException(nameof(reference.HierarchyType));
                }
            }

            return objectIdReferenceIds;
        }

        /// <summary>
        /// Проверяет, разрешена ли текущему пользователю команда без привязки к справочнику.
        /// </summary>
        public bool IsCommandAllowed(AccessCommandId command)
        {
            // new int[1] is one id of value 0, so the emptiness checks pass. With referenceId 0 no
            // reference is loaded, and the check ends in the reference-less, command-level branch.
            return IsCommandAllowed(command, 0, new int[1], out List<AllowedObjectInfo> _);
        }

        public bool IsCommandAllowed(AccessCommandId command, int referenceId, int objectId, out AllowedObjectInfo allowedObject)
        {
            return IsCommandAllowed(command, referenceId, objectId, 0, out allowedObject);
        }

        /// <summary>
        /// When objectId is 0 the link id is checked in its place; linkId is not passed on by this
        /// overload.
        /// </summary>
        public bool IsCommandAllowed(AccessCommandId command, int referenceId, int objectId, int linkId, out AllowedObjectInfo allowedObject)
        {
            allowedObject = null;

            if (objectId == 0 && linkId != 0)
                objectId = linkId;

            if (IsCommandAllowed(command, referenceId, new[] { objectId }, out List<AllowedObjectInfo> allowedObjects))
            {
                // The single id was sent, so the first entry is taken. The caller receives that
                // entry's IsAllowed, which for administrators depends on what
                // GetAllowedByAdminObjects returns.
                allowedObject = allowedObjects[0];
                return allowedObject.IsAllowed;
            }

            return false;
        }

        public bool IsCommandAllowed(AccessCommandId command, int referenceId, int[] objectIds, out List<AllowedObjectInfo> allowedObjects)
        {
            // The list is created before the empty check, so an empty input returns false with an
            // empty list and never a null one.
            allowedObjects = new List<AllowedObjectInfo>(objectIds.Length);

            if (objectIds.IsEmpty())
                return false;

            // Administrators skip all rights lookups unless AccessRightsChecksAdmins is set in
            // configuration.
            if (Session.Access.IsAdministrator && !AccessRightsChecksAdmins)
            {
                allowedObjects = GetAllowedByAdminObjects(objectIds);
                return true;
            }

            ParameterGroup reference = null;
            // Only positive ids are looked up. Zero or negative leaves reference null, which leads
            // to the command-level check instead of the per-object one.
            if (referenceId > 0)
            {
                var parameterGroupsGateway = new ParameterGroupsGateway(this);
                reference = parameterGroupsGateway.GetParameterGroup(referenceId, true);
                // A group that is not itself a Reference, such as a subordinate group, is replaced
                // by its master group so that the rights of the owning reference are checked.
                if (reference != null && reference.GroupType != ParameterGroupType.Reference)
                    reference = parameterGroupsGateway.GetMasterGroup(reference);
            }

            // The cast sends the call to the ParameterGroup overload, with linkId left at 0.
            return IsCommandAllowed(command, reference, (IEnumerable<int>)objectIds, out allowedObjects);
        }

        public bool IsCommandAllowed(AccessCommandId command, ParameterGroup reference, int objectId, out AllowedObjectInfo allowedObject)
        {
            return IsCommandAllowed(command, reference, objectId, 0, out allowedObject);
        }

        public bool IsCommandAllowed(AccessCommandId command, ParameterGroup reference, int objectId, int linkId, out AllowedObjectInfo allowedObject)
        {
            // linkId is passed through here, so a nonzero value selects the query-based branch of
            // GetAllowedObjects.
            var result = IsCommandAllowed(command, reference, new[] { objectId }, out List<AllowedObjectInfo> allowedObjects, linkId);
            // SingleOrDefault yields null for an empty list and throws if the check returned more
            // than one entry for the one id.
            allowedObject = allowedObjects.SingleOrDefault();
            return result;
        }

        /// <summary>
        /// Unlike the int[] overload, this one looks up any referenceId, including 0 or negatives.
        /// A null result still falls back to the command-level check.
        /// </summary>
        public bool IsCommandAllowed(AccessCommandId command, int referenceId, IEnumerable<int> objectIds, out List<AllowedObjectInfo> allowedObjects, int linkId = 0)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(this);
            var reference = parameterGroupsGateway.GetParameterGroup(referenceId, true);
            if (reference != null && reference.GroupType != ParameterGroupType.Reference)
                reference = parameterGroupsGateway.GetMasterGroup(reference);

            return IsCommandAllowed(command, reference, objectIds, out allowedObjects, linkId);
        }

        public bool IsCommandAllowed(AccessCommandId command, ParameterGroup parameterGroup, IEnumerable<int> objectIds, out List<AllowedObjectInfo> allowedObjects, int linkId = 0)
        {
            // Null or empty input throws here rather than returning false as the int[] overload
            // does.
            ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(objectIds, nameof(objectIds));

            if (Session.Access.IsAdministrator && !AccessRightsChecksAdmins)
            {
                allowedObjects = GetAllowedByAdminObjects(objectIds);
                return true;
            }

            if (parameterGroup != null)
            {
                // Instance references need a real check only for the commands in
                // _specialInstancesCommands. For any other command on such a reference, every
                // object counts as allowed, as for an administrator.
                var isSpecialInstancesCommand = _specialInstancesCommands.Contains(command);
                var isObjectsInstances = parameterGroup.IsObjectsInstancesImpl == true;
                var checkInstances = isObjectsInstances && isSpecialInstancesCommand;
                // The count is taken before the lookup so the result can be compared with the
                // number of ids requested; objectIds is enumerated more than once below.
                var objectsCount = objectIds.Count();

                if (isObjectsInstances && !isSpecialInstancesCommand)
                {
                    allowedObjects = GetAllowedByAdminObjects(objectIds);
                    return true;
                }

                var accessType = command.GetAccessType();
                // Instance checks are run against the source objects the instances point to; other
                // references are checked directly with the command's access type.
                allowedObjects = checkInstances
                    ? GetInstancesAllowedObjects(command, parameterGroup, objectIds)
                    : GetAllowedObjects(command, parameterGroup, objectIds, linkId, accessType);

                var allowedObjectIds = allowedObjects.Select(allowedObject => allowedObject.ObjectId).ToHashSet();

                // Both conditions must hold: at least as many entries as requested ids, and every
                // requested id present among them. For example, ids {5, 7} with one entry for 5
                // give false. Only presence is tested here, not each entry's IsAllowed.
                return allowedObjects.Count >= objectsCount && objectIds.TrueForAll(objectId => allowedObjectIds.Contains(objectId));
            }

            AllowedObjectInfo commandAllowedObject = null;

            // A request with reference 0 and object 0 loads the user's rights that are not tied to
            // any object; their groups are the user's groups for a command-level check.
            var accessResponses = GetAccess(new[] { new AccessInfoRequest(0, 0, AccessTypeID.All, false) }, true, AccessRightsLoadOptions.None, null);
            if (!accessResponses.IsNullOrEmpty())
            {
                var userGroupIds = accessResponses.SelectMany(x => x.AccessRights.Groups).Select(x => ((PrimaryKey)x.Key).Id);

                var allowedGroups = AccessCache.Instance.GetCommandEnabledGroups((int)command);
                var disabledGroups = AccessCache.Instance.GetCommandDisabledGroups((int)command);

                // For commands with a system views or catalogs counterpart, both commands' group
                // lists are merged. The ?? handles either list being null: when the first is null,
                // the counterpart's list is used alone.
                if (command.TryGetSystemViewsOrCatalogsCommand(out var systemCommand))
                {
                    allowedGroups = allowedGroups?.Union(AccessCache.Instance.GetCommandEnabledGroups((int)systemCommand)).ToList()
                                    ?? AccessCache.Instance.GetCommandEnabledGroups((int)systemCommand);
                    disabledGroups = disabledGroups?.Union(AccessCache.Instance.GetCommandDisabledGroups((int)systemCommand)).ToList()
                                     ?? AccessCache.Instance.GetCommandDisabledGroups((int)systemCommand);
                }

                // Membership in any disabled group denies the command even if the user is also in
                // an enabled group.
                if (disabledGroups != null && disabledGroups.Intersect(userGroupIds).Any())
                {
                    commandAllowedObject = new AllowedObjectInfo(false);
                }
                else if (allowedGroups != null && allowedGroups.Intersect(userGroupIds).Any())
                {
                    var accessObjects = accessResponses
                        .SelectMany(x => x.AccessRights.Objects)
                        .Where(x => allowedGroups.Contains(x.GroupId));

                    // A direct grant (no credential and not on behalf of another user) is
                    // preferred over one given through a credential or on behalf of someone. If no
                    // access object belongs to an enabled group, it throws.
                    var accessObject = accessObjects.FirstOrDefault(x => x.CredentialID == 0 && x.OnBehalfOf == 0)
                                       ?? accessObjects.FirstOrDefault()
                                       ?? throw new NullReferenceException("accessRights");

                    commandAllowedObject = new AllowedObjectInfo
                    {
                        IsAllowed = true,
                        CredentialId = accessObject.CredentialID,
                        OnBehalfOf = accessObject.OnBehalfOf,
                        ObjectId = 0
                    };
                }
            }

            // With no access responses, or with no matching enabled group, the result is a single
            // denied entry, so callers always get exactly one element in this branch.
            if (commandAllowedObject == null)
                commandAllowedObject = new AllowedObjectInfo(false);

            allowedObjects = new List<AllowedObjectInfo> { commandAllowedObject };
            return commandAllowedObject.IsAllowed;
        }

        /// <summary>
        /// Checks instance objects by their source objects: each instance is looked up through the
        /// link reference, the command is checked on the sources, and each source's result is
        /// copied to its instances.
        /// </summary>
        private List<AllowedObjectInfo> GetInstancesAllowedObjects(AccessCommandId command, ParameterGroup reference, IEnumerable<int> objectIds, int linkId = 0)
        {
            // Editing an instance is checked as ObjectChangeInstances on its source; any other
            // command is checked unchanged.
            var sourceCommand = command == AccessCommandId.ObjectEdit ? AccessCommandId.ObjectChangeInstances : command;

            var parameterGroupsGateway = new ParameterGroupsGateway(this);
            parameterGroupsGateway.LoadObjectsInstancesData(reference);

            if (reference.ObjectsInstancesData is null)
                throw new InvalidOperationException(nameof(reference.ObjectsInstancesData));

            var sourceReference = parameterGroupsGateway.GetParameterGroup(reference.ObjectsInstancesData.MasterReferenceID, true);
            if (sourceReference is null)
                throw new InvalidOperationException(nameof(sourceReference));

            var linkToSourceObject = parameterGroupsGateway.GetParameterGroup(reference.ObjectsInstancesData.LinkToObjectID, true);
            if (linkToSourceObject is null)
                throw new InvalidOperationException(nameof(linkToSourceObject));

            LinkSystemFields sourceField, instanceField;
            // The link can point either way. If its master group is not the instance reference,
            // sources are on the MasterID side and instances on SlaveID; otherwise the sides are
            // swapped.
            if (linkToSourceObject.MasterGroupId != ((PrimaryKey)reference.Key).Id)
            {
                sourceField = LinkSystemFields.MasterID;
                instanceField = LinkSystemFields.SlaveID;
            }
            else
            {
                sourceField = LinkSystemFields.SlaveID;
                instanceField = LinkSystemFields.MasterID;
            }

            // Source field is added first, so column 0 of the reader below is the source id and
            // column 1 the instance id.
            var query = SelectQueryBuilder.Create(linkToSourceObject, Database)
                .AddField(sourceField)
                .AddField(instanceField)
                .WithOneOfTerm(instanceField, objectIds);

            var sourceInstances = new Dictionary<int, List<int>>();
            using (new DatabaseSession(Database))
            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    var sourceId = reader.GetInt32(0);
                    var instanceId = reader.GetInt32(1);
                    // Several instances can share one source, so they are grouped. For example,
                    // rows (10,1) and (10,2) give {10:[1,2]}.
                    sourceInstances.GetOrAdd(sourceId, () => new List<int>()).Add(instanceId);
                }
            }

            // Sources are always checked with the Object access type, whatever the command's own
            // access type is.
            var sourceAllowedObjects = GetAllowedObjects(sourceCommand, sourceReference, sourceInstances.Keys, linkId, AccessTypeID.Object);

            var result = new List<AllowedObjectInfo>();
            foreach (var sourceAllowedObject in sourceAllowedObjects)
            {
                // Every returned source id is expected to be one of the keys that were sent;
                // otherwise it throws.
                if (!sourceInstances.TryGetValue(sourceAllowedObject.ObjectId, out var correspondInstances))
                    throw new InvalidOperationException(nameof(correspondInstances));

                foreach (var instanceId in correspondInstances)
                {
                    // Each instance gets a copy of its source's result with only ObjectId
                    // replaced. Instances whose source returned no entry get none, which makes the
                    // caller's presence check fail.
                    var instanceAllowedObject = new AllowedObjectInfo(sourceAllowedObject) { ObjectId = instanceId };
                    result.Add(instanceAllowedObject);
                }
            }

            return result;
        }

        public List<AllowedObjectInfo> GetAllowedObjects(AccessCommandId command, ParameterGroup parameterGroup, IEnumerable<int> objectIds, int linkId = 0, AccessTypeID accessType = AccessTypeID.Object, bool forInstanceSpecialAccess = false)
        {
            // Only null is rejected here. An empty sequence is accepted and returns straight away
            // below, which an empty list of source ids from the instance path can reach.
            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup, nameof(parameterGroup));
            ArgumentsValidator.ThrowIfCollectionIsNull(objectIds, nameof(objectIds));

            var objectIdList = objectIds.ToList();
            if (Session.Access.IsAdministrator && !AccessRightsChecksAdmins || objectIdList.Count == 0)
                return GetAllowedByAdminObjects(objectIdList);

            var allowedObjects = new List<AllowedObjectInfo>();

            // A nonzero linkId uses a database query per segment instead of the in-memory group
            // matching below.
            if (linkId != 0)
            {
                // The user's credential access state is computed once for all ids and then reused
                // for every segment's query.
                var credentialAccessState = CredentialAccessRightsManager.GetUserAnyCredentialAccessState(
                    Database, UserId, ((PrimaryKey)parameterGroup.Key).Id, objectIdList, command, CredentialTargetTypes.ReferenceObjects);

                allowedObjects = new List<AllowedObjectInfo>(objectIdList.Count);
                // Ids are split into segments no larger than the database's MaxRowsPerInsert, so
                // each query gets a bounded id list.
                foreach (var segment in objectIdList.SplitBySegments(Database.Features.MaxRowsPerInsert))
                {
                    var segmentIds = segment.ToList();
                    // Runs on each segment before the query. The empty check right after it means
                    // a segment left empty after this call is skipped.
                    ValidateAccessForDesignContextChanges(command, parameterGroup, segmentIds, allowedObjects);

                    if (segmentIds.IsNullOrEmpty())
                        continue;

                    var query = AccessGatewayQueries.BuildGetAllowedObjectsQuery(this, command, parameterGroup, segmentIds, linkId, credentialAccessState);
                    using (new DatabaseSession(Database))
                    {
                        // Rows are mapped into AllowedObjectInfo by the names of its FieldNames
                        // enum.
                        allowedObjects.AddRange(query.ExecuteTypedList<AllowedObjectInfo>(AdvancedEnumsExtensions.EnumHelper<AllowedObjectInfo.FieldNames>.AllNames, false));
                    }
                }

                return allowedObjects;
            }

            // One access request is made per id, all against the same reference and with the given
            // access type.
            var requests = objectIdList
                .Select(objId => new AccessInfoRequest(((PrimaryKey)parameterGroup.Key).Id, objId, accessType, false))
                .ToList();
            var accessResponses = GetAccess(requests, true, AccessRightsLoadOptions.None, null);

            var enabledGroups = AccessCache.Instance.GetCommandEnabledGroups((int)command);
            var disabledGroups = AccessCache.Instance.GetCommandDisabledGroups((int)command);

            // Reads are not checked against design-context changes; every other command is.
            if (command != AccessCommandId.ObjectRead)
                ValidateAccessForDesignContextChanges(command, parameterGroup, objectIdList, allowedObjects);

            // Ids that are skipped below get no entry at all, not a denied one, so the caller sees
            // them as missing.
            foreach (var objectId in objectIdList)
            {
                var accessResponse = accessResponses.FirstOrDefault(x => x.ReferenceId == ((PrimaryKey)parameterGroup.Key).Id && x.ObjectId == objectId);
                if (accessResponse == null)
                    continue;

                var objectGroupIds = accessResponse.AccessRights.Groups.Select(x => ((PrimaryKey)x.Key).Id).ToList();
                // A disabled group wins over an enabled one for the same object, as in the
                // command-level check.
                if (disabledGroups.Intersect(objectGroupIds).Any())
                    continue;

                var selectedGroups = enabledGroups.Intersect(objectGroupIds);
                if (!selectedGroups.Any())
                    continue;

                // A grant without a credential is preferred over one given through a credential.
                // Unlike the command-level branch, OnBehalfOf does not affect the choice here.
                var accessObject = accessResponse.AccessRights.Objects.FirstOrDefault(o => selectedGroups.Contains(o.GroupId) && o.CredentialID == 0)
                                   ?? accessResponse.AccessRights.Objects.FirstOrDefault(o => selectedGroups.Contains(o.GroupId))
                                   ?? throw new InvalidOperationException("accessObject");

                // Only allowed objects are added in this branch, each with the on-behalf-of user
                // and credential of the chosen grant.
                allowedObjects.Add(new AllowedObjectInfo(objectId, accessObject.OnBehalfOf, accessObject.CredentialID, true));
            }

            return allowedObjects;
        }
    }
}
