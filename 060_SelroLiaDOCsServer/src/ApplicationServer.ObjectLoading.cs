/*
 * Serves client requests that load objects, their versions, hierarchy and link data, reference
 * records and parameter values, copies objects and files, and manages change-notification
 * subscriptions. Each public method opens a DatabaseClientMethodSession with its own name and
 * arguments, does its work through a reader or a gateway built on that session's database and the
 * shared SessionData, and disposes the session when done. Object lists are handed as readers to
 * ReadObjects, and most have count variants that clone the settings with the CountMode flag and
 * pass an empty request Guid. FaultExceptions are logged and rethrown unchanged, while any other
 * exception is wrapped by Fault.Build with a per-operation error code. Subscriptions live in the
 * shared _subscriptions list, guarded by a lock, and are mirrored into NotificationManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.Server
{
    /// <summary>
    /// Represents SelroLia DOCs application server.
    /// </summary>
    internal partial class ApplicationServer : IApplicationServer, ILoggingData, IDisposable, IMailServer, IMailFileServer
    {
        #region GetObjectVersions

        /// <summary>
        /// Downloads the versions of obhect from the database
        /// </summary>
        /// <param name="masterGroupId">ID of group of the object</param>
        /// <param name="objectId">ID of the object</param>
        /// <param name="settings">The settings of the data downloaded from the database </param>
        /// <seealso cref="IApplicationServer.GetObjectVersions"/>    
        public int GetObjectVersions(Guid requestGuid, int masterGroupId, int objectId, ObjectLoadSettings settings)
        {
            // Every public method here repeats this try/catch shape: a FaultException already
            // carries a client-ready fault, so it is only logged and rethrown with its stack
            // intact, while any other exception becomes a new fault tagged with this operation's
            // error code.
            try
            {
                // The session receives the method name and the call's arguments and is disposed
                // when the block exits, including when the reader or ReadObjects throws.
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetObjectVersions), masterGroupId, objectId, settings))
                {
                    // The reader is not in a using block here; ReadObjects takes it together with
                    // requestGuid and produces the int that is returned.
                    var reader = new VersionsReader(masterGroupId, objectId, settings, mgr.Database, SessionData);
                    return ReadObjects(requestGuid, reader);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                // A bare throw keeps the original fault and stack trace instead of rebuilding
                // them.
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetObjectVersions, ex);
            }
        }

        /// <summary>
        /// Downloads the count of object versions from the database
        /// </summary>
        /// <param name="masterGroupId">ID of group of the object</param>
        /// <param name="objectId">ID of the object</param>
        /// <param name="settings">The settings of the data downloaded from the database </param>
        /// <seealso cref="IApplicationServer.GetObjectVersionsCount"/>    
        public int GetObjectVersionsCount(int masterGroupId, int objectId, ObjectLoadSettings settings)
        {
            // Same flow as GetObjectVersions, but the reader gets a count-mode settings object.
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetObjectVersionsCount), masterGroupId, objectId, settings))
                {
                    // The reader receives a clone of the settings carrying the CountMode flag
                    // instead of the caller's instance. Guid.Empty is passed because count methods
                    // receive no request Guid.
                    var reader = new VersionsReader(masterGroupId, objectId, settings.Clone(ObjectLoadSettings.AdditionalFlags.CountMode), mgr.Database, SessionData);
                    return ReadObjects(Guid.Empty, reader);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetObjectVersionsCount, ex);
            }
        }
        #endregion

        #region GetObjectsCount

        /// <summary>
        /// Gets the count of objects belongs to the group with the identifier requested
        /// </summary>
        /// <param name="masterGroupId">The identifier of the group for which to perform a search</param>
        /// <param name="settings">The datails for building the list..</param>
        /// <seealso cref="IApplicationServer.GetObjectsCount"/>    
        public int GetObjectsCount(int masterGroupId, ObjectLoadSettings settings)
        {
            try
            {
                // The session is given one CountMode clone of the settings, and the reader below
                // gets a second, separate clone.
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetObjectsCount),masterGroupId, settings.Clone(ObjectLoadSettings.AdditionalFlags.CountMode)))
                {
                    var reader = new ListReader(masterGroupId, settings.Clone(ObjectLoadSettings.AdditionalFlags.CountMode), mgr.Database, SessionData);
                    // In count mode, the int from ReadObjects is the value returned to the caller
                    // as the object count.
                    return ReadObjects(Guid.Empty, reader);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetObjectsCount, ex);
            }
        }

        #region GetSimpleHierarchyObjects

        /// <summary>
        /// Loads objects of the group along a simple hierarchy, starting from objectIds at the
        /// given inheritanceLevel. The reader must be initialized with these values before
        /// ReadObjects consumes it.
        /// </summary>
        public int GetSimpleHierarchyObjects(Guid requestGuid, int masterGroupId, ObjectLoadSettings settings, List<int> objectIds, int inheritanceLevel)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetSimpleHierarchyObjects),masterGroupId, settings, objectIds, inheritanceLevel))
                {
                    var reader = new SimpleHierarchyReader(masterGroupId, settings, mgr.Database, SessionData);
                    // Initialize takes inheritanceLevel first and objectIds second, the reverse of
                    // this method's parameter order.
                    reader.Initialize(inheritanceLevel, objectIds);

                    return ReadObjects(requestGuid, reader);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetSimpleHierarchyObjects, ex);
            }
        }

        #endregion

        #region GetSimpleHierarchyObjectsCount

        /// <summary>
        /// Count counterpart of GetSimpleHierarchyObjects. It builds the same reader with CountMode
        /// settings and returns the result of ReadObjects under Guid.Empty.
        /// </summary>
        public int GetSimpleHierarchyObjectsCount(int masterGroupId, ObjectLoadSettings settings, List<int> objectIds, int inheritanceLevel)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetSimpleHierarchyObjectsCount), masterGroupId, settings.Clone(ObjectLoadSettings.AdditionalFlags.CountMode), objectIds, inheritanceLevel))
                {
                    var reader = new SimpleHierarchyReader(masterGroupId, settings.Clone(ObjectLoadSettings.AdditionalFlags.CountMode), mgr.Database, SessionData);
                    // Initialization still has to happen before ReadObjects, even in count mode.
                    reader.Initialize(inheritanceLevel, objectIds);

                    return ReadObjects(Guid.Empty, reader);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetSimpleHierarchyObjectsCount, ex);
            }
        }

        #endregion

        #region GetComplexHierarchyObjects

        /// <summary>
        /// Loads objects linked through the hierarchy group hierarchyGoupId below parentRecordIds,
        /// down to inheritanceLevel, and streams them under requestGuid through ReadObjects.
        /// </summary>
        public int GetComplexHierarchyObjects(Guid requestGuid, int masterGroupId, int hierarchyGoupId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetComplexHierarchyObjects), masterGroupId, hierarchyGoupId, settings, parentRecordIds, inheritanceLevel))
                {
                    var reader = new ComplexHierarchyReader(masterGroupId, settings, mgr.Database, SessionData);
                    // ComplexHierarchyReader.Initialize takes the hierarchy group, then the parent
                    // ids, then the level. This order differs from
                    // SimpleHierarchyReader.Initialize.
                    reader.Initialize(hierarchyGoupId, parentRecordIds, inheritanceLevel);

                    return ReadObjects(requestGuid, reader);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetComplexHierarchyObjects, ex);
            }
        }

        #endregion

        #region GetComplexHierarchyObjectsCount

        /// <summary>
        /// Returns the count of complex-hierarchy objects. Unlike the version and list counts, it
        /// reads the total straight from the reader and does not go through ReadObjects.
        /// </summary>
        public int GetComplexHierarchyObjectsCount(int masterGroupId, int hierarchyGoupId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetComplexHierarchyObjectsCount), masterGroupId, hierarchyGoupId, settings.Clone(ObjectLoadSettings.AdditionalFlags.CountMode), parentRecordIds, inheritanceLevel))
                using (var reader = new ComplexHierarchyReader(masterGroupId, settings.Clone(ObjectLoadSettings.AdditionalFlags.CountMode), mgr.Database, SessionData))
                {
                    // Here the reader sits in its own using block, so it is disposed together with
                    // the session, reader first.
                    reader.Initialize(hierarchyGoupId, parentRecordIds, inheritanceLevel);
                    // MoveNext is called once before TotalCount is read, and no further rows are
                    // iterated.
                    reader.MoveNext();

                    return reader.TotalCount;
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetComplexHierarchyObjectsCount, ex);
            }
        }

        #endregion

        #region GetLinkedObjects

        /// <summary>
        /// Sends linked objects to the client through the duplex callback channel and returns the
        /// link table in LinkedObjectsLoadResult. It returns null when a loading pass it runs sends
        /// nothing.
        /// </summary>
        public LinkedObjectsLoadResult GetLinkedObjects(Guid requestGuid, int masterGroupId, ObjectLoadSettings settings, List<int> masterIds, List<int> linkPath)
        {
            try
            {               
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetLinkedObjects), masterGroupId, settings, masterIds, linkPath))
                {
                    // The callback channel comes from the current WCF OperationContext, so this
                    // method depends on being called inside a service operation that has a
                    // callback contract.
                    var callback = OperationContext.Current.GetCallbackChannel<IApplicationServerCallback>();
                    var channel = (IContextChannel)callback;

                    // The channel's current timeout is saved so the finally block can restore it.
                    // While objects are pushed through the callback, the timeout is raised to 15
                    // minutes.
                    var timeout = channel.OperationTimeout;
                    channel.OperationTimeout = TimeSpan.FromMinutes(15.0);

                    try
                    {
                        var result = new LinkedObjectsLoadResult();

                        using (var reader = new LinkReader(masterGroupId, linkPath, masterIds, settings, mgr.Database, SessionData))
                        {
                            // GetLinks returns the link table, which becomes result.Data whatever
                            // happens afterwards.
                            result.Data = reader.GetLinks();

                            // An empty link table ends the call early with a result whose
                            // PartCount is left at its default. If Data is null, the method does
                            // not stop here and the loading passes still run.
                            if (result.Data != null && result.Data.RowCount == 0)
                                return result;

                            int nummberObjectsReaded = 0;

                            // The linked objects themselves are sent unless the
                            // NoLoadLinkedObjects flag is set. Reset rewinds the reader after
                            // GetLinks so the objects are read from the start.
                            if (!settings.Flags.HasFlag(ObjectLoadSettings.AdditionalFlags.NoLoadLinkedObjects))
                            {
                                reader.Reset();
                                // The first pass starts counting from 0. If it sends nothing, the
                                // method returns null instead of the result, even though Data was
                                // filled.
                                nummberObjectsReaded = ReadAndSendObjectsToClient(requestGuid, reader, callback, channel, 0);

                                if (nummberObjectsReaded == 0)
                                    return null;
                            }

                            // The hierarchy pass rewinds the reader again and uses a separate
                            // hierarchy link reader created from it, which is disposed right after
                            // the pass.
                            if (settings.LoadHierarchy)
                            {
                                reader.Reset();
                                using (var linkReader = reader.CreateHierarchyLinkReader())
                                {
                                    // The count from the first pass, or 0 if that pass was
                                    // skipped, goes in as the starting value, and the returned
                                    // value replaces it.
                                    nummberObjectsReaded = ReadAndSendObjectsToClient(requestGuid, linkReader, callback, channel, nummberObjectsReaded);
                                }

                                if (nummberObjectsReaded == 0)
                                    return null;
                            }

                            // PartCount receives the last value returned by
                            // ReadAndSendObjectsToClient. If both passes were skipped, it stays 0.
                            result.PartCount = nummberObjectsReaded;
                        }

                        return result;
                    }
                    finally
                    {
                        // Restoring the timeout in finally stops the 15-minute limit from staying
                        // on the channel after the early returns or after an exception.
                        channel.OperationTimeout = timeout;
                    }
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetLinkedObjects, ex);
            }
        }

        #endregion

        #region GetLinkedObjectsCount

        /// <summary>
        /// Returns the count of linked objects for the masters and link path. A count-mode
        /// LinkReader is advanced once and its TotalCount is read, without sending anything through
        /// the callback.
        /// </summary>
        public int GetLinkedObjectsCount(int masterGroupId, ObjectLoadSettings settings, List<int> masterIds, List<int> linkPath)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetLinkedObjectsCount), masterGroupId, settings.Clone(ObjectLoadSettings.AdditionalFlags.CountMode), masterIds, linkPath))
                using (var reader = new LinkReader(masterGroupId, linkPath, masterIds, settings.Clone(ObjectLoadSettings.AdditionalFlags.CountMode), mgr.Database, SessionData))
                {
                    // Only one MoveNext call is made, and its result is not checked before
                    // TotalCount is returned.
                    reader.MoveNext();
                    return reader.TotalCount;
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetLinkedObjectsCount, ex);
            }
        }

        #endregion

        #region GetAnyReferenceLinkMasterObjects

        /// <summary>
        /// Downloads all master objects for a link of type 'AnyReferenceLink'
        /// </summary>
        /// <param name="groupId">The identifier of the group in which the values ​​of another link are stored</param>
        /// <param name="linkId">Link Identifier</param>
        /// <param name="slaveGroupId">Identifier of the group of the slave object</param>
        /// <param name="slaveId">Identifier of the slave object</param>
        /// <returns>Master Objects</returns>
        public int GetAnyReferenceLinkMasterObjects(Guid requestGuid, int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetAnyReferenceLinkMasterObjects), groupId, linkId, slaveGroupId, slaveId, settings))
                {
                     // The reader receives the link's group, the link id and the slave object's
                     // group and id, and ReadObjects streams the matching master objects under
                     // requestGuid.
                     var reader = new AnyReferenceLinkMasterObjectsReader(groupId, linkId, slaveGroupId, slaveId, settings, mgr.Database, SessionData);
                     return ReadObjects(requestGuid, reader);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetAnyReferenceLinkMasterObjects, ex);
            }
        }
        #endregion

        #region GetAnyReferenceLinkMasterObjectsCount

        /// <summary>
        /// Downloads count of the master objects for a link of type 'AnyReferenceLink'
        /// </summary>
        /// <param name="groupId">The identifier of the group in which the values ​​of another link are stored</param>
        /// <param name="linkId">Link Identifier</param>
        /// <param name="slaveGroupId">Identifier of the group of the slave object</param>
        /// <param name="slaveId">Identifier of the slave object</param>
        /// <returns>Count of the Master Objects</returns>
        public int GetAnyReferenceLinkMasterObjectsCount(int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetAnyReferenceLinkMasterObjectsCount), groupId, linkId, slaveGroupId, slaveId, settings.Clone(ObjectLoadSettings.AdditionalFlags.CountMode)))
                {
                    // Count mode works as in the other count methods: cloned settings with
                    // CountMode and Guid.Empty passed to ReadObjects.
                    var reader = new AnyReferenceLinkMasterObjectsReader(groupId, linkId, slaveGroupId, slaveId, settings.Clone(ObjectLoadSettings.AdditionalFlags.CountMode), mgr.Database, SessionData);
                    return ReadObjects(Guid.Empty, reader);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetAnyReferenceLinkMasterObjects, ex);
            }
        }
        #endregion

        #endregion

        #region GetTreeReferenceData

        /// <summary>
        /// Returns tree reference records of the group below parentRecordId at inheritanceLevel. A
        /// new ReferenceGateway is built for each call over the session's database.
        /// </summary>
        public ReferenceDataObjectCollection GetTreeReferenceData(int masterGroupId, DataLoadSettings settings, int parentRecordId, int inheritanceLevel)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetTreeReferenceData), masterGroupId, settings,
                    parentRecordId, inheritanceLevel))
                {
                    // The gateway is used only for this one call and is not kept.
                    return new ReferenceGateway(mgr.Database, masterGroupId, SessionData).GetReferenceData(settings, parentRecordId, inheritanceLevel);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetTreeReferenceData, ex);
            }
        }

        #endregion

        #region GetComplexHierarchyData

        /// <summary>
        /// The gateway is built with referenceId in the position where the other methods pass a
        /// group id, and it returns the complex hierarchy data below parentRecordId.
        /// </summary>
        public ComplexHierarchyLinkData GetComplexHierarchyData(int referenceId, int parentRecordId, int inheritanceLevel, DataLoadSettings settings)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetComplexHierarchyData), referenceId,parentRecordId, inheritanceLevel, settings))
                {
                    return new ReferenceGateway(mgr.Database, referenceId, SessionData).GetComplexHierarchyData(settings, parentRecordId, inheritanceLevel);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetComplexHierarchyObjectData, ex);
            }
        }

        #endregion

        #region GetLinkReferenceData

        /// <summary>
        /// Returns reference records of linkGroupId linked to masterRecordId. The gateway is built
        /// for the master group, and the link group goes to the gateway call.
        /// </summary>
        public ReferenceDataObjectCollection GetLinkReferenceData(int masterGroupId, int linkGroupId, DataLoadSettings settings, int masterRecordId)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetLinkReferenceData), masterGroupId, linkGroupId, settings, masterRecordId))
                {
                    return new ReferenceGateway(mgr.Database, masterGroupId, SessionData).GetLinkReferenceData(settings, linkGroupId, masterRecordId);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetLinkReferenceData, ex);
            }
        }

        #endregion

        #region GetReferenceDataObject

        /// <summary>
        /// Returns one record by its GuidKey. lockObject is passed to GetRecord together with the
        /// load settings.
        /// </summary>
        public ReferenceDataObject GetReferenceDataObject(int groupID, GuidKey objectKey, DataLoadSettings settings, bool lockObject)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetReferenceDataObject), groupID, objectKey, settings, lockObject))
                {
                    return new ReferenceGateway(mgr.Database, groupID, SessionData).GetRecord(objectKey, settings, lockObject);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetReferenceDataObject, ex);
            }
        }

        #endregion

        #region GetObjectParameterValue

        /// <summary>
        /// Returns a single parameter value of one object, read through a gateway built for
        /// groupId.
        /// </summary>
        public DynamicData GetObjectParameterValue(int groupId, int objectId, int parameterId)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetObjectParameterValue), groupId, objectId, parameterId))
                {
                    return new ReferenceGateway(mgr.Database, groupId, SessionData).GetParameterValue(objectId, parameterId);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetObjectParameterValue, ex);
            }
        }

        #endregion

        #region GetObjectParameterValues

        /// <summary>
        /// Multi-parameter form of GetObjectParameterValue. The gateway returns a dictionary of the
        /// requested values, keyed by int.
        /// </summary>
        public Dictionary<int, DynamicData> GetObjectParameterValues(int groupId, int objectId, int[] parameterIds)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetObjectParameterValues), groupId, objectId, parameterIds))
                {
                    return new ReferenceGateway(mgr.Database, groupId, SessionData).GetParameterValues(objectId, parameterIds);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetObjectParameterValue, ex);
            }
        }

        #endregion

        #region CreateReferenceData

        /// <summary>
        /// Adds a new record to the group and returns the same data instance. settings and
        /// lockObject reach only the session, not the gateway.
        /// </summary>
        public ReferenceDataObject CreateReferenceData(int groupID, ReferenceDataObject data, DataLoadSettings settings, bool lockObject)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(CreateReferenceData), groupID, data, settings, lockObject))
                {
                    // AddRecord is called with null as its second argument.
                    new ReferenceGateway(mgr.Database, groupID, SessionData).AddRecord(data, null);
                    // Parameters are cleared on the passed-in object after it is stored, so the
                    // instance sent back no longer holds the parameter values it arrived with.
                    data.ClearParameters();
                    return data;
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.CreateReferenceData, ex);
            }
        }

        #endregion

        #region CopyObjects

        /// <summary>
        /// Copies objects within parameters.ReferenceId through the gateway's CreateCopy and
        /// returns its result unchanged.
        /// </summary>
        public CopyObjectsResult CopyObjects(CopyObjectsParameters parameters)
        {
            try
            {
                // The session receives the first and last entries of Objects. An empty Objects
                // collection makes First throw InvalidOperationException, which the general catch
                // turns into a fault.
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(CopyObjects), parameters.ReferenceId, parameters.Objects.First(), parameters.Objects.Last()))
                {
                    return new ReferenceGateway(mgr.Database, parameters.ReferenceId, SessionData).CreateCopy(parameters);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetReferenceDataObject, ex);
            }
        }

        #endregion

        #region DuplicateFile

        /// <summary>
        /// Copies a file object, signs the first copy when the signature type exists, updates its
        /// file path and returns the freshly loaded record. It returns null in every other outcome.
        /// </summary>
        public ReferenceDataObject DuplicateFile(CopyObjectsParameters parameters)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(DuplicateFile), parameters))
                {
                    var gateway = new ReferenceGateway(mgr.Database, parameters.ReferenceId, SessionData);
                    // Duplication happens only when the gateway's group key Guid equals
                    // SystemParameterGroups.Files. Any other reference falls through to return
                    // null without copying anything.
                    if (gateway.Group.Key.Guid == SystemParameterGroups.Files)
                    {
                        // A null copy result means there is nothing to return.
                        var copyResult = gateway.CreateCopy(parameters);
                        if (copyResult == null)
                        {
                            return null;
                        }

                        ReferenceDataObjectCollection collection;
                        // The copied objects are looked up under the same ReferenceId the copy was
                        // requested for. If none are listed for it, null is returned.
                        if (!copyResult.CopiedObjectsByReference.TryGetValue(parameters.ReferenceId, out collection))
                        {
                            return null;
                        }

                        // Only the first copied object is signed, has its path updated and is
                        // returned, even if the collection holds more.
                        var firstFile = collection.FirstOrDefault();
                        if (firstFile == null)
                        {
                            return null;
                        }

                        //создаем подпись
                        var signatureGateway = new SignatureGateway(mgr.Database, SessionData);

                        // The signature type is looked up by a fixed key. When no type is found,
                        // signing is skipped and the copy is still returned.
                        var signatureType = signatureGateway.GetSignatureType(new GuidKey(new Guid("bf43c1be-022c-4236-a7ce-8db12ea73d09")));

                        if (signatureType != null)
                        {
                            // The signature ties the new copy's id and version to the current
                            // session user. It is created directly in the Success state, with its
                            // resolution text taken from the resources.
                            var signature = new Signature
                            {
                                ObjectId = firstFile.Key.Id,
                                ObjectVersion = firstFile.Version,
                                ReferenceId = parameters.ReferenceId,
                                TypeId = signatureType.Key.Id,
                                Resolution = Properties.Resources.DublicateSignatureResolution,
                                UserId = SessionData.UserId,
                                State = SignatureState.Success
                            };

                            signatureGateway.AddSignature(signature);
                        }

                        // The file path is updated after the signature step, whether or not a
                        // signature was added.
                        new FileReferenceGateway(mgr.Database, SessionData).UpdateFilePath(firstFile.Key.Id);

                        // The record is reloaded with settings that cover only the gateway's own
                        // group, and lockObject is false, so the returned copy is not locked.
                        var settings = new DataLoadSettings(new List<ParameterGroup> { gateway.Group });
                        return gateway.GetRecord(firstFile.Key, settings, false);                        
                    }

                    return null;
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.CopyFileError, ex);
            }
        }

        #endregion

        #region Subscribe

        /// <summary>
        /// Registers a change watcher and returns its id, or 0 when nothing was registered.
        /// </summary>
        public int Subscribe(NotificationType type, ObjectKeyCollection objects)
        {
            try
            {
                // The four object-level types need a non-empty key list, and
                // ChangedReferenceCatalog needs none. Any other type, or an object type with an
                // empty list, returns 0 and opens no session.
                bool isObjectNotification = type == NotificationType.ChangedObject
                    || type == NotificationType.DeletedObject
                    || type == NotificationType.AddedObject
                    || type == NotificationType.AddedObjectVersion;
                bool isReferenceCatalogNotification = type == NotificationType.ChangedReferenceCatalog;

                if ((isObjectNotification && objects.Count != 0) || isReferenceCatalogNotification)
                {
                    using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(Subscribe), type, objects))
                    {
                        // Post-increment hands out the current counter value and advances it. For
                        // example, with the counter at 5 this call returns 5 and the next call
                        // gets 6.
                        int watcherId = _nextWatcherId++;

                        if (isObjectNotification)
                        {                            
                            // Each key becomes its own subscription, and all of them share one
                            // watcherId, so a later Unsubscribe with that id removes them all
                            // together.
                            foreach (ObjectKey key in objects)
                                Subscribe(new ObjectWatchKey(type, key.ReferenceId, key.ObjectId), new ObjectWatcherItem(watcherId, type)).WatcherId = watcherId;                            
                        }
                        else
                        {
                            // A catalog watch has a single key that carries only the notification
                            // type, so exactly one subscription is created.
                            Subscribe(new ReferenceCatalogWatchKey { Type = type }, new ReferenceCatalogWatcherItem(watcherId, type)).WatcherId = watcherId;
                        }

                        return watcherId;
                    }
                }

                return 0;
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetReferenceDataObject, ex);
            }
        }

        /// <summary>
        /// Wraps the key and item in a Subscription, adds it to _subscriptions under the list's
        /// lock, then registers it with NotificationManager after the lock is released. The caller
        /// sets WatcherId on the returned subscription after it is already in the list.
        /// </summary>
        private Subscription Subscribe(WatchKey key, WatcherItem item)
        {
            var subscription = new Subscription(key, item);

            lock (_subscriptions)
                _subscriptions.Add(subscription);
            
            NotificationManager.Subscribe(key, item);

            return subscription;
        }
        #endregion

        #region Unsubscribe

        /// <summary>
        /// Removes every subscription carrying watcherId, from the local list and from
        /// NotificationManager.
        /// </summary>
        public void Unsubscribe(int watcherId)
        {
            try
            {
                using (var mgr = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(Unsubscribe), watcherId))
                {
                    // The key/item pairs are collected so NotificationManager can be called after
                    // the lock is released.
                    var itemsToRemove = new List<KeyValuePair<WatchKey, WatcherItem>>();
                    lock (_subscriptions)
                    {
                        // Matches are set to null in place instead of removed inside the loop, so
                        // the indices stay valid, and one RemoveAll then compacts the list.
                        for (int i = 0; i < _subscriptions.Count; i++)
                        {
                            if (_subscriptions[i].WatcherId == watcherId)
                            {
                                itemsToRemove.Add(new KeyValuePair<WatchKey, WatcherItem>(_subscriptions[i].Key, _subscriptions[i].Item));
                                _subscriptions[i] = null;
                            }
                        }

                        _subscriptions.RemoveAll(s => s == null);
                    }

                    // NotificationManager is called only when something matched. An id with no
                    // subscriptions leaves everything unchanged and raises no error.
                    if (itemsToRemove.Count > 0)
                        NotificationManager.Unsubscribe(itemsToRemove);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetReferenceDataObject, ex);
            }
        }
        #endregion
    }
}
