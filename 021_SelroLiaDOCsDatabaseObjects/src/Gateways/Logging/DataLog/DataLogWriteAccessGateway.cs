/*
 * Writes data-log events about access changes and owner changes for reference objects, but only
 * when the reference's parameter group has LogData enabled. Each public method resolves the
 * parameter group and its tree through ParameterGroupsGateway. It then reads the object
 * description with only the default parameter loaded. From the group, the object's class, the
 * session and the gateway's time and event-id providers it builds a DataLogContext and hands it to
 * a new DataLoggerObjectAccess. The single-object methods share this setup through
 * CreateCommonLogObjects, while the owner change repeats it inline so that one group, tree and
 * session serve many objects.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging.DataLog
{
    using System.Collections.Generic;
    using System.Linq;
    using Data;
    using SelroLia.DOCs.DatabaseObjects.Cache;
    using SelroLia.DOCs.DatabaseObjects.Logging;
    using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
    using SelroLia.DOCs.DatabaseObjects.Logging.Readers;
    using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;

    /// <summary>
    /// Гейтвей для записи информации о доступе в лог данных
    /// </summary>
    /// <seealso cref="SelroLia.DOCs.DatabaseObjects.Gateways.Gateway" />
    internal class DataLogWriteAccessGateway : Gateway
    {
        #region Constructor

        public DataLogWriteAccessGateway(Gateway parentGateway) : base(parentGateway)
        {
        }

        #endregion

        #region Access

        /// <summary>
        /// Logs the new access list for one object: each new entry is paired with the old entry
        /// that has the same PrimaryKey, or with null when there is none, and both are passed to
        /// the converter together with Database and Session.
        /// </summary>
        public void LogSetAcessToReferenceObject(int referenceId, int objectId, IReadOnlyList<AccessObject> accessObjects, IReadOnlyList<AccessObject> oldAccessObjects)
        {
            // When logging is off for the reference, nothing is written and the access lists are
            // never converted.
            if (!CreateCommonLogObjects(referenceId,
                                        objectId,
                                        out DataLogContext dataLogContext,
                                        out ReferenceObjectDescription referenceObject))
            {
                return;
            }

            IDataLoggerObjectAccess dataLogger = new DataLoggerObjectAccess();
            // FirstOrDefault scans oldAccessObjects once per new entry, so the work grows with the
            // product of both list sizes. If several old entries share a key, only the first is
            // used.
            List<AccessObjectXmlDescription> accessObjectsDescriptions = accessObjects.Select(accessObject =>
            {
                return AccessObjectXmlDescriptionConverter.FromAccessObject(accessObject,
                                                                            oldAccessObjects.FirstOrDefault(x =>
                                                                            {
                                                                                return x.PrimaryKey == accessObject.PrimaryKey;
                                                                            }),
                                                                            Database,
                                                                            Session);
            }).ToList();
            dataLogger.LogEventSetReferenceObjectAccess(dataLogContext, referenceObject, accessObjectsDescriptions);
        }

        /// <summary>
        /// Logs that access was cleared on one object. An objectId of 0 returns before any database
        /// read, so no event is written for it.
        /// </summary>
        public void LogClearAccess(int referenceId, int objectId)
        {
            if (objectId == 0)
            {
                return;
            }

            if (!CreateCommonLogObjects(referenceId,
                                        objectId,
                                        out DataLogContext dataLogContext,
                                        out ReferenceObjectDescription referenceObject))
            {
                return;
            }

            IDataLoggerObjectAccess dataLogger = new DataLoggerObjectAccess();
            dataLogger.LogEventClearAccess(dataLogContext, referenceObject);
        }

        #endregion

        #region Owner

        /// <summary>
        /// Logs an owner change for many objects in one call. The objects are read as one batch;
        /// each gets its own DataLogContext built from its own class, while the group, tree,
        /// session and owner info are shared.
        /// </summary>
        public void LogChangeOwner(int referenceId, IReadOnlyCollection<int> objectIds, int ownerId)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(this);
            var parameterGroup = parameterGroupsGateway.GetParameterGroup(referenceId, true);
            // A missing group and a group with LogData false both return here, before the owner's
            // user info is read.
            if (parameterGroup is not { LogData: true })
            {
                return;
            }

            var parameterGroupsTree = parameterGroupsGateway.GetParameterGroupTree(referenceId, LoadChildParameterGroupsMode.ReferencesOnly, false);

            var objectDescriptionReader = new ReferenceObjectDescriptionReader(Database, Session, referenceId)
            {
                LoadOnlyDefaultParameter = true
            };

            var dataLogParamGroup = new DataLogParameterGroup(parameterGroup, parameterGroupsTree);
            var logSession = new LogSession(Session);
            var ownerUserInfo = UsersReader.GetUserInfo(ownerId);

            var logEventArgumentsCollection = new List<(DataLogContext dataLogContext, ReferenceObjectDescription singleReferenceObjectDescription)>(objectIds.Count);

            var objectVersions = new List<ObjectVersion>();
            // Version 0 is requested for every id, the same version CreateCommonLogObjects asks
            // for.
            objectVersions.AddRange(objectIds.Select(x => new ObjectVersion(x, 0)));

            // Only objects present in the returned dictionary get a log entry; ids the reader does
            // not return are skipped silently.
            foreach (KeyValuePair<int, ReferenceObjectDescription> kv in objectDescriptionReader.GetReferenceObjects(objectVersions))
            {
                ReferenceObjectDescription singleReferenceObjectDescription = kv.Value;
                var logClassObject = new LogClassObject(ClassesCache.GetOrAdd(singleReferenceObjectDescription.ClassDescription.Guid));
                var dataLogContext = new DataLogContext(dataLogParamGroup, logClassObject, logSession, ObjectActionDateTimeProvider, EventGuidProvider);
                logEventArgumentsCollection.Add((dataLogContext, singleReferenceObjectDescription));
            }

            IDataLoggerObjectAccess dataLogger = new DataLoggerObjectAccess();
            dataLogger.LogEventChangeOwner(logEventArgumentsCollection, ownerUserInfo);
        }

        #endregion

        /// <summary>
        /// Shared setup for the single-object methods. It returns false with both outputs null when
        /// the group is missing or LogData is false; otherwise it reads the object at version 0 and
        /// builds its context. Callers must check the result before using the outputs.
        /// </summary>
        private bool CreateCommonLogObjects(int referenceId, int objectId,
                                            out DataLogContext dataLogContext, out ReferenceObjectDescription referenceObject)
        {
            dataLogContext = null;
            referenceObject = null;

            var parameterGroupsGateway = new ParameterGroupsGateway(this);
            ParameterGroup parameterGroup = parameterGroupsGateway.GetParameterGroup(referenceId, true);
            if (parameterGroup is not {LogData: true})
            {
                return false;
            }

            ParameterGroupCollection parameterGroupsTree = parameterGroupsGateway.GetParameterGroupTree(referenceId, LoadChildParameterGroupsMode.ReferencesOnly, false);

            var objectDescriptionReader = new ReferenceObjectDescriptionReader(Database, Session, referenceId)
            {
                LoadOnlyDefaultParameter = true
            };

            referenceObject = objectDescriptionReader.GetReferenceObject(objectId, 0);
            var dataLogParamGroup = new DataLogParameterGroup(parameterGroup, parameterGroupsTree);
            // The log class comes from the read object's class description, looked up by its Guid
            // through ClassesCache.GetOrAdd.
            var logClassObject = new LogClassObject(ClassesCache.GetOrAdd(referenceObject.ClassDescription.Guid));
            var logSession = new LogSession(Session);
            dataLogContext = new DataLogContext(dataLogParamGroup, logClassObject, logSession, ObjectActionDateTimeProvider, EventGuidProvider);

            return true;
        }
    }
}
