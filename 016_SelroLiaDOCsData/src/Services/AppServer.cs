using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Data.Logging.DataLog;
using SelroLia.DOCs.Data.Logging.DownloadsLog;
using SelroLia.DOCs.Data.Logging.Import;
using SelroLia.DOCs.Data.Logging.MacroRunLog;
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Data.Logging.StagesLog;
using SelroLia.DOCs.Data.Logging.StructureLog;
using SelroLia.DOCs.Data.Logging.SystemLog;
using SelroLia.DOCs.Data.Logging.UpdatesLog;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Data.DesignContexts.Events;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.RPC.Server;
using System.IO;

namespace SelroLia.DOCs.Data.Services
{
    /// <summary>
    /// Abstract server contract for the "App" service. Every operation is abstract and tagged with
    /// AttachedTo, and in each case shown the tag string equals the method name. A renamed method
    /// that keeps its old tag string therefore stays bound to the old name. Every operation takes a
    /// ServerCallContext as its last parameter.
    /// </summary>
    public abstract class AppServer : ServiceServer
    {
        /// <summary>
        /// Service descriptor for this contract. It uses InstanceMode.PerSession (the server's
        /// instance keeps the session Connect opened for the calls after it) and
        /// TransferMode.Streamed, so operations below that take or return Stream, or that use
        /// RequestReader and ResponseWriter, depend on the streamed transfer mode. The static is
        /// created once and shared by all instances.
        /// </summary>
        public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Data.Services", "App", InstanceMode.PerSession, TransferMode.Streamed);

        /// <summary>
        /// Browsable(false) and EditorBrowsable(Never) hide this from designers and IntelliSense.
        /// It is still public because the hosting side has to call it to wire the notification
        /// channel.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetupNotify(NotifyWriter<NotificationData> notify)
        {
            // Setup rejects null, so once this has run, Notify is never null. Before it runs, the
            // property holds its default null, so implementations must not push notifications
            // until the host has called SetupNotify.
            Notify = notify ?? throw new ArgumentNullException(nameof(notify));
        }

        /// <summary>
        /// The private setter means only SetupNotify can assign this, and SetupNotify never assigns
        /// null.
        /// </summary>
        public NotifyWriter<NotificationData> Notify { get; private set; }

        /// <summary>
        /// Hidden from designers and IntelliSense like SetupNotify. It exists for the host to
        /// inject the disconnect channel and is not part of the callable contract.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetupPerformDisconnect(NotifyWriter notify)
        {
            // Same rule as SetupNotify: a null writer throws ArgumentNullException and leaves the
            // previous value in place. Until this runs, PerformDisconnect is null.
            PerformDisconnect = notify ?? throw new ArgumentNullException(nameof(notify));
        }

        /// <summary>
        /// This is a plain NotifyWriter with no payload type, unlike Notify. It can only be
        /// assigned through SetupPerformDisconnect.
        /// </summary>
        public NotifyWriter PerformDisconnect { get; private set; }

        /// <summary>
        /// Hidden from designers and IntelliSense. The host injects the plugin feedback channel
        /// through this method.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetupNotifyPlugin(FeedbackWriter<PluginNotificationData, PluginNotificationData> notify)
        {
            // A null writer throws before assignment, so a failed call never clears a writer that
            // was set earlier. The writer is typed for plugin notifications in both directions,
            // and the same type is used for what is sent and what comes back.
            NotifyPlugin = notify ?? throw new ArgumentNullException(nameof(notify));
        }

        /// <summary>
        /// This can only be assigned through SetupNotifyPlugin.
        /// </summary>
        public FeedbackWriter<PluginNotificationData, PluginNotificationData> NotifyPlugin { get; private set; }

        #region Access

        /// <summary>
        /// Checks one command against a single object and link in a reference.
        /// </summary>
        [AttachedTo("IsCommandAllowed")]
        public abstract ValueTask<bool> IsCommandAllowed(int commandId, int referenceId, int objectId, int linkId, ServerCallContext context);

        /// <summary>
        /// This is the batch form of IsCommandAllowed over several objects of one reference. It
        /// returns a single bool for the whole set, not one per object.
        /// </summary>
        [AttachedTo("IsCommandAllowedForAllObjects")]
        public abstract ValueTask<bool> IsCommandAllowedForAllObjects(int commandId, int referenceId, int[] objectIds, ServerCallContext context);

        [AttachedTo("FindAccessGroup")]
        public abstract ValueTask<AccessGroup> FindAccessGroup(string accessGroup, ServerCallContext context);

        [AttachedTo("GetAccessGroups")]
        public abstract ValueTask<List<AccessGroup>> GetAccessGroups(int typeId, int referenceId, int objectId, ServerCallContext context);

        [AttachedTo("GetAccessGroup")]
        public abstract ValueTask<AccessGroup> GetAccessGroup(GuidKey key, ServerCallContext context);

        [AttachedTo("SaveAccessGroup")]
        public abstract ValueTask<GuidKey> SaveAccessGroup(AccessGroup group, ServerCallContext context);

        [AttachedTo("DeleteAccessGroup")]
        public abstract ValueTask<bool> DeleteAccessGroup(int groupId, ServerCallContext context);

        /// <summary>
        /// When currentUser and getParentObjectId are set, they change which user and object the
        /// rights are resolved for. stageId narrows the rights to one stage.
        /// </summary>
        [AttachedTo("GetAccess")]
        public abstract ValueTask<AccessRights> GetAccess(int referenceId, int objectId, int stageId, AccessTypeID type, bool currentUser, bool getParentObjectId, AccessRightsLoadOptions options, ServerCallContext context);

        /// <summary>
        /// This is the multi-object form of GetAccess. It takes no stageId.
        /// </summary>
        [AttachedTo("GetAccesses")]
        public abstract ValueTask<List<AccessRights>> GetAccesses(int referenceId, int[] objectIds, AccessTypeID type, bool currentUser, bool getParentObjectId, AccessRightsLoadOptions options, ServerCallContext context);

        /// <summary>
        /// Writes access entries and groups together for one object and stage. It returns the keys
        /// of the saved items.
        /// </summary>
        [AttachedTo("SetAccess")]
        public abstract ValueTask<List<GuidKey>> SetAccess(int referenceId, int objectId, int stageId, AccessObject[] access, AccessGroup[] groups, ServerCallContext context);

        /// <summary>
        /// Clears access on one object and, unlike SetAccess, takes no stage.
        /// </summary>
        [AttachedTo("ClearAccess")]
        public abstract ValueTask ClearAccess(int referenceId, int objectId, ServerCallContext context);

        [AttachedTo("HasAdminAccess")]
        public abstract ValueTask<bool> HasAdminAccess(int userId, ServerCallContext context);

        /// <summary>
        /// The reference is identified by Guid here, while most access operations take an int
        /// referenceId.
        /// </summary>
        [AttachedTo("WriteAccessesEvent")]
        public abstract ValueTask WriteAccessesEvent(AccessesLogEventType eventType, Guid referenceId, int objectId, ServerCallContext context);

        [AttachedTo("GetAccessesEventFilterParameters")]
        public abstract ValueTask<AccessesLogFilterParameters> GetAccessesEventFilterParameters(ServerCallContext context);

        #endregion
        #region Access Caching

        /// <summary>
        /// The operations in this region take an explicit userId rather than the caller from the
        /// context, so they can compute access for any user.
        /// </summary>
        [AttachedTo("FindReferencesWithExplicitAccessesForUser")]
        public abstract ValueTask<List<int>> FindReferencesWithExplicitAccessesForUser(int userId, ServerCallContext context);

        [AttachedTo("GetReferencesStructureAccess")]
        public abstract ValueTask<List<AccessRights>> GetReferencesStructureAccess(int userId, List<int> references, ServerCallContext context);

        [AttachedTo("GetReferencesObjectsAccess")]
        public abstract ValueTask<List<AccessRights>> GetReferencesObjectsAccess(int userId, List<int> references, ServerCallContext context);

        [AttachedTo("FindExplicitlyAccessedObjects")]
        public abstract ValueTask<List<int>> FindExplicitlyAccessedObjects(int userId, int referenceId, ServerCallContext context);

        [AttachedTo("FindObjectsWithOwnerAccess")]
        public abstract ValueTask<List<int>> FindObjectsWithOwnerAccess(int userId, int referenceId, ServerCallContext context);

        [AttachedTo("GetReferenceObjectsAccesses")]
        public abstract ValueTask<List<AccessRights>> GetReferenceObjectsAccesses(int userId, int referenceId, List<int> objectsIds, ServerCallContext context);

        [AttachedTo("GetReferenceObjectsOwnerAccesses")]
        public abstract ValueTask<List<AccessRights>> GetReferenceObjectsOwnerAccesses(List<int> references, ServerCallContext context);

        /// <summary>
        /// These refresh operations take no arguments except AccessCacheRefreshReference, which
        /// limits the refresh to one reference.
        /// </summary>
        [AttachedTo("AccessCacheRefreshStages")]
        public abstract ValueTask AccessCacheRefreshStages(ServerCallContext context);

        [AttachedTo("AccessCacheRefreshReferences")]
        public abstract ValueTask AccessCacheRefreshReferences(ServerCallContext context);

        [AttachedTo("AccessCacheRefreshReference")]
        public abstract ValueTask AccessCacheRefreshReference(int referenceId, ServerCallContext context);

        [AttachedTo("UpdateLinkInheritedAccesses")]
        public abstract ValueTask UpdateLinkInheritedAccesses(int referenceId, ServerCallContext context);
        #endregion

        [AttachedTo("LoadSimpleReferences")]
        public abstract ValueTask<Dictionary<int, SimpleReference>> LoadSimpleReferences(int[] referenceIDs, ServerCallContext context);

        [AttachedTo("LoadSimpleStages")]
        public abstract ValueTask<Dictionary<int, SimpleStage>> LoadSimpleStages(ServerCallContext context);

        /// <summary>
        /// clientViewID is the first argument here, unlike the other LoadSimple operations.
        /// </summary>
        [AttachedTo("LoadSimpleObjects")]
        public abstract ValueTask<Dictionary<int, SimpleObject>> LoadSimpleObjects(int clientViewID, int referenceID, List<int> objectIDs, ServerCallContext context);
        #region ApplicabilitySettings

        [AttachedTo("GetExcludedIds")]
        public abstract ValueTask<List<int>> GetExcludedIds(ApplicabilitySettingsData applicabilitySettingsData, ServerCallContext context);

        #endregion

        #region Assignment

        [AttachedTo("GetAssignmentNewNumber")]
        public abstract ValueTask<int> GetAssignmentNewNumber(ServerCallContext context);

        #endregion

        #region Catalogs

        [AttachedTo("GetReferenceCatalogs")]
        public abstract ValueTask<List<Catalog>> GetReferenceCatalogs(int referenceId, ServerCallContext context);

        [AttachedTo("GetCatalogFolders")]
        public abstract ValueTask<List<CatalogFolder>> GetCatalogFolders(int catalogId, ServerCallContext context);

        [AttachedTo("SaveCatalog")]
        public abstract ValueTask<GuidKey> SaveCatalog(int referenceId, Catalog catalog, ServerCallContext context);

        [AttachedTo("DeleteCatalog")]
        public abstract ValueTask<bool> DeleteCatalog(int catalogId, ServerCallContext context);

        [AttachedTo("SaveCatalogFolder")]
        public abstract ValueTask<GuidKey> SaveCatalogFolder(int catalogId, CatalogFolder folder, ServerCallContext context);

        [AttachedTo("DeleteCatalogFolder")]
        public abstract ValueTask<bool> DeleteCatalogFolder(int folderId, ServerCallContext context);

        [AttachedTo("ChangeCatalogFolderObjects")]
        public abstract ValueTask<List<int>> ChangeCatalogFolderObjects(int folderId, List<int> addObjects, List<int> deleteObjects, ServerCallContext context);

        #endregion

        #region Changes

        [AttachedTo("CreateReferenceData")]
        public abstract ValueTask<ReferenceDataObject> CreateReferenceData(ReferenceDataObject data, ServerCallContext context);

        [AttachedTo("CreateObjects")]
        public abstract ValueTask<ReferenceDataObjectCollection> CreateObjects(ReferenceDataObjectCollection dataObjects, ServerCallContext context);

        /// <summary>
        /// unlockObject lets the caller release the object's lock in the same call as the update,
        /// pairing with lockObject in GetReferenceDataObject.
        /// </summary>
        [AttachedTo("UpdateReferenceData")]
        public abstract ValueTask<ReferenceDataObject> UpdateReferenceData(int groupId, ReferenceDataObject data, DataLoadSettings settings, bool unlockObject, ServerCallContext context);

        [AttachedTo("ChangeObjects")]
        public abstract ValueTask<ChangeObjectsResult> ChangeObjects(ChangeObjectsData data, ServerCallContext context);

        [AttachedTo("RemoveReferenceData")]
        public abstract ValueTask<DeleteOperationResult> RemoveReferenceData(int groupId, int objectId, ServerCallContext context);

        /// <summary>
        /// Returns one result per object, keyed by int, so a partial failure shows up per entry
        /// instead of failing the whole call.
        /// </summary>
        [AttachedTo("DeleteObjects")]
        public abstract ValueTask<Dictionary<int, DeleteOperationResult>> DeleteObjects(List<ObjectKey> objects, ServerCallContext context);

        /// <summary>
        /// Releases locks taken by GetReferenceDataObject or GetReferenceDataObjects when
        /// lockObject is true.
        /// </summary>
        [AttachedTo("UnlockReferenceData")]
        public abstract ValueTask UnlockReferenceData(int groupId, int[] objectIds, ServerCallContext context);

        #endregion

        #region HierarchyOperations

        /// <summary>
        /// editableStructures limits which structures the save may change.
        /// </summary>
        [AttachedTo("SaveComplexHierarchyLinks")]
        public abstract ValueTask<List<HierarchyLinkData>> SaveComplexHierarchyLinks(int masterGroupId, HierarchyLinkData[] links, List<int> editableStructures, ServerCallContext context);

        /// <summary>
        /// Returns the Guids of links that would form a loop. The other check operations return
        /// results per link instead.
        /// </summary>
        [AttachedTo("CheckLoopingComplexHierarchyLinks")]
        public abstract ValueTask<List<Guid>> CheckLoopingComplexHierarchyLinks(int masterGroupId, List<CheckHierarchyLinkData> links, ServerCallContext context);

        [AttachedTo("CheckComplexHierarchyLinks")]
        public abstract ValueTask<IReadOnlyCollection<CheckLinkResultData>> CheckComplexHierarchyLinks(int masterGroupId, IReadOnlyCollection<int> parents, IReadOnlyCollection<int> children, int structureTypeId, bool isPrototypes, ServerCallContext context);

        [AttachedTo("SetLinkContext")]
        public abstract ValueTask<bool> SetLinkContext(int linkId, int masterId, int slaveId, byte[] contextData, ServerCallContext context);

        [AttachedTo("SetGlobalValues")]
        public abstract ValueTask SetGlobalValues(int referenceId, int objectId, List<Parameter> values, ServerCallContext context);

        [AttachedTo("SetMainHierarchyLink")]
        public abstract ValueTask<bool> SetMainHierarchyLink(int referenceId, int hierarchyGroupId, int objectId, Guid mainLinkGuid, ServerCallContext context);

        #endregion

        #region References

        /// <summary>
        /// Moves one object a single step, up when up is true and down otherwise. It returns every
        /// object whose order changed, which can be more than the moved object.
        /// </summary>
        [AttachedTo("MoveReferenceObject")]
        public abstract ValueTask<List<NewObjectOrder>> MoveReferenceObject(int groupId, int objectId, bool up, ServerCallContext context);

        /// <summary>
        /// Returns the new orders of the affected objects rather than a bool.
        /// </summary>
        [AttachedTo("SwapObjectOrders")]
        public abstract ValueTask<List<NewObjectOrder>> SwapObjectOrders(int groupId, int firstObjectId, int secondObjectId, ServerCallContext context);

        /// <summary>
        /// Places the listed objects at the given order. The result lists every object whose order
        /// changed.
        /// </summary>
        [AttachedTo("MoveReferenceObjects")]
        public abstract ValueTask<List<NewObjectOrder>> MoveReferenceObjects(int groupId, List<int> objectIds, int order, ServerCallContext context);

        [AttachedTo("CopyProductStructureChanges")]
        public abstract ValueTask CopyProductStructureChanges(int sourceId, int destinationId, ServerCallContext context);

        [AttachedTo("RestoreHierarchyLinkInPS")]
        public abstract ValueTask RestoreHierarchyLinkInPS(Guid linkId, int productStructureId, ServerCallContext context);

        [AttachedTo("IncreaseSelectionObjectRank")]
        public abstract ValueTask IncreaseSelectionObjectRank(int referenceId, int objectId, string contextName, ServerCallContext context);

        [AttachedTo("ReplaceProductByStructure")]
        public abstract ValueTask ReplaceProductByStructure(int productStructure, Guid hierarchyLink, int replacement, ServerCallContext context);

        [AttachedTo("SetObjectsOwner")]
        public abstract ValueTask SetObjectsOwner(int[] objects, int reference, int user, ServerCallContext context);

        /// <summary>
        /// Renumbers operations of the given processes using first, step and length. For example,
        /// first 5, step 5 and length 3 would read as 005, 010, 015 if length is the padded width.
        /// The results pair each id with its new text number.
        /// </summary>
        [AttachedTo("UpdateTechnologyOperationNumbers")]
        public abstract ValueTask<List<KeyValuePair<int, string>>> UpdateTechnologyOperationNumbers(List<int> processIds, int first, int step, int length, ServerCallContext context);

        /// <summary>
        /// Same numbering scheme as UpdateTechnologyOperationNumbers, applied to steps of the given
        /// operations.
        /// </summary>
        [AttachedTo("UpdateTechnologyStepNumbers")]
        public abstract ValueTask<List<KeyValuePair<int, string>>> UpdateTechnologyStepNumbers(List<int> operationIds, int first, int step, int length, ServerCallContext context);

        [AttachedTo("CopyObjects")]
        public abstract ValueTask<CopyObjectsResult> CopyObjects(CopyObjectsParameters parameters, ServerCallContext context);

        #region Workflow

        [AttachedTo("AddWorkflowObjects")]
        public abstract ValueTask<List<ObjectKey>> AddWorkflowObjects(int workflowId, List<ObjectKey> objects, ServerCallContext context);

        [AttachedTo("RemoveWorkflowObjects")]
        public abstract ValueTask RemoveWorkflowObjects(int workflowId, List<GroupObjects<int>> objects, ServerCallContext context);

        [AttachedTo("SetWorkflowWorkStage")]
        public abstract ValueTask<List<ObjectFlag>> SetWorkflowWorkStage(int taskId, ServerCallContext context);

        [AttachedTo("ApplyWorkflowSolution")]
        public abstract ValueTask<ApplySolutionResult> ApplyWorkflowSolution(int taskId, Guid solutionGuid, string resolution, ServerCallContext context);

        #endregion

        [AttachedTo("ImportFromParentStructure")]
        public abstract ValueTask ImportFromParentStructure(int hierarchyGroupId, IReadOnlyCollection<int> objectsIds, int sourceStructureId, int parentStructureId, int designContextId, ServerCallContext context);

        [AttachedTo("ReplaceRepresentation")]
        public abstract ValueTask<int> ReplaceRepresentation(int instanceGroupId, int instanceId, int sourceObjectRepresentationId, ServerCallContext context);
        #endregion

        #region ReferenceDescription

        [AttachedTo("GetCharacteristicUsages")]
        public abstract ValueTask<List<CharacteristicUsageData>> GetCharacteristicUsages(int characteristicId, ServerCallContext context);

        #endregion

        #region ClientConfiguration

        [AttachedTo("GetClientConfigurations")]
        public abstract ValueTask<List<ClientConfiguration>> GetClientConfigurations(ServerCallContext context);

        [AttachedTo("GetWebConfigurations")]
        public abstract ValueTask<List<ClientConfiguration>> GetWebConfigurations(ServerCallContext context);

        [AttachedTo("GetDefaultConfiguration")]
        public abstract ValueTask<ClientConfiguration> GetDefaultConfiguration(ServerCallContext context);

        [AttachedTo("SaveClientConfiguration")]
        public abstract ValueTask SaveClientConfiguration(ClientConfiguration configuration, ServerCallContext context);

        [AttachedTo("DeleteClientConfiguration")]
        public abstract ValueTask<bool> DeleteClientConfiguration(Guid configurationGuid, ServerCallContext context);

        /// <summary>
        /// Returns a Stream, which relies on the streamed transfer mode. ImportClientConfigurations
        /// takes a Stream back.
        /// </summary>
        [AttachedTo("ExportClientConfigurations")]
        public abstract ValueTask<Stream> ExportClientConfigurations(List<Guid> guids, ServerCallContext context);

        /// <summary>
        /// The counterpart of ExportClientConfigurations. It returns the configurations that were
        /// read from the stream.
        /// </summary>
        [AttachedTo("ImportClientConfigurations")]
        public abstract ValueTask<List<ClientConfiguration>> ImportClientConfigurations(Stream data, ServerCallContext context);

        #endregion

        #region Connection

        [AttachedTo("Connect")]
        public abstract ValueTask<ConnectionResult> Connect(ConnectionParameters parameters, ServerCallContext context);

        [AttachedTo("Disconnect")]
        public abstract ValueTask Disconnect(ServerCallContext context);

        [AttachedTo("CloseUserConnection")]
        public abstract ValueTask CloseUserConnection(int[] clientViewIds, ServerCallContext context);

        [AttachedTo("IsSameHost")]
        public abstract ValueTask<bool> IsSameHost(string hostNameOrAddress, ServerCallContext context);

        [AttachedTo("GetConnectedUsers")]
        public abstract ValueTask<List<ConnectionInfo>> GetConnectedUsers(ServerCallContext context);

        #endregion

        #region ClientView

        [AttachedTo("GetClientView")]
        public abstract ValueTask<ClientView> GetClientView(int id, bool options, ServerCallContext context);

        /// <summary>
        /// expirationDate may be null. oldPassword travels in plain form in this call.
        /// </summary>
        [AttachedTo("ChangePassword")]
        public abstract ValueTask<bool> ChangePassword(int userId, string oldPassword, string newPassword, DateTime? expirationDate, ServerCallContext context);

        [AttachedTo("IsMasterPasswordExists")]
        public abstract ValueTask<bool> IsMasterPasswordExists(int userId, ServerCallContext context);


        [AttachedTo("SetMasterPassword")]
        public abstract ValueTask<bool> SetMasterPassword(int userId, string masterPassword, ServerCallContext context);


        [AttachedTo("SetPasswordFromMasterPassword")]
        public abstract ValueTask<bool> SetPasswordFromMasterPassword(int userId, ServerCallContext context);

        [AttachedTo("GetUserBySid")]
        public abstract ValueTask<int> GetUserBySid(string sid, ServerCallContext context);

        [AttachedTo("GetClientViews")]
        public abstract ValueTask<List<ClientView>> GetClientViews(int[] skip, ServerCallContext context);

        [AttachedTo("UpdateCurrentUserOptions")]
        public abstract ValueTask UpdateCurrentUserOptions(ClientView clientView, ServerCallContext context);

        #endregion

        #region Import/Export

        /// <summary>
        /// Export streams its result in parts through the response writer rather than returning a
        /// single value. Implementations should write all parts before the returned ValueTask
        /// completes.
        /// </summary>
        [AttachedTo("Export")]
        public abstract ValueTask Export(ExportMessage message, ResponseWriter<ExportPartMessage> response, ServerCallContext context);

        /// <summary>
        /// This is the only operation shown with both a RequestReader and a ResponseWriter. Import
        /// parts are read in while progress or result parts are written back over the same call.
        /// </summary>
        [AttachedTo("Import")]
        public abstract ValueTask Import(RequestReader<ImportMessage> request, ResponseWriter<ImportPartMessage> response, ServerCallContext context);

        #endregion

        #region Notification

        [AttachedTo("GetHosts")]
        public abstract ValueTask<List<string>> GetHosts(ServerCallContext context);

        /// <summary>
        /// Returns a watcher id. Unsubscribe takes that same id to stop notifications.
        /// </summary>
        [AttachedTo("Subscribe")]
        public abstract ValueTask<int> Subscribe(NotificationType type, ObjectKeyCollection objects, ServerCallContext context);

        [AttachedTo("Unsubscribe")]
        public abstract ValueTask Unsubscribe(int watcherId, ServerCallContext context);

        #endregion

        #region Plugin

        [AttachedTo("GetApplications")]
        public abstract ValueTask<List<ApplicationDataObject>> GetApplications(ServerCallContext context);

        [AttachedTo("SaveApplication")]
        public abstract ValueTask SaveApplication(ApplicationDataObject applicationDataObject, ServerCallContext context);

        [AttachedTo("DeleteApplication")]
        public abstract ValueTask DeleteApplication(ApplicationDataObject applicationDataObject, ServerCallContext context);

        #endregion

        #region CompatibilityMode

        [AttachedTo("GetWindowsInCompatibilityMode")]
        public abstract ValueTask<List<CompatibilityWindow>> GetWindowsInCompatibilityMode(ServerCallContext context);

        [AttachedTo("SetWindowsInCompatibilityMode")]
        public abstract ValueTask SetWindowsInCompatibilityMode(List<Guid> ids, ServerCallContext context);

        #endregion

        #region FileMSATokenService

        [AttachedTo("CreateToken")]
        public abstract ValueTask<FileAuthTokenData> CreateToken(AuthInfo authInfo, byte[] content, ServerCallContext context);

        #endregion

        #region Authentication

        /// <summary>
        /// The token pair is produced here. RefreshAuthToken needs the refresh token and the same
        /// clientId.
        /// </summary>
        [AttachedTo("GenerateAuthToken")]
        public abstract ValueTask<AuthTokenData> GenerateAuthToken(string clientId, ConnectionParameters parameters, ServerCallContext context);

        [AttachedTo("RefreshAuthToken")]
        public abstract ValueTask<AuthTokenData> RefreshAuthToken(string refreshToken, string clientId, ConnectionParameters parameters, ServerCallContext context);

        #endregion

        #region FullTextSearch

        [AttachedTo("RecreateFullTextSearchIndicies")]
        public abstract ValueTask RecreateFullTextSearchIndicies(int groupId, ServerCallContext context);

        #endregion

        #region DataLog

        [AttachedTo("GetReferencesWithDataLogging")]
        public abstract ValueTask<DataLogReference[]> GetReferencesWithDataLogging(ServerCallContext context);

        /// <summary>
        /// Takes one event id as long. GetDataChangeEventDetails is the batch form within the same
        /// reference.
        /// </summary>
        [AttachedTo("GetDataChangeEventDetail")]
        public abstract ValueTask<DataLogEventDetails> GetDataChangeEventDetail(int referenceId, long eventId, ServerCallContext context);

        [AttachedTo("GetDataChangeEventDetails")]
        public abstract ValueTask<DataLogEventDetails[]> GetDataChangeEventDetails(int referenceId, ICollection<long> events, ServerCallContext context);

        #endregion

        #region DesignContexts

        [AttachedTo("GetSubstitutesForDesignContext")]
        public abstract ValueTask<List<int>> GetSubstitutesForDesignContext(int referenceId, int contextId, DateTime? date, ServerCallContext context);

        [AttachedTo("DeleteDesignContextChanges")]
        public abstract ValueTask DeleteDesignContextChanges(int referenceId, List<int> substituteIds, ServerCallContext context);

        /// <summary>
        /// The dictionary maps substitute ids to a bool flag, and the operation name says copy or
        /// move. The returned events describe the changes applied.
        /// </summary>
        [AttachedTo("CopyMoveDesignContextChanges")]
        public abstract ValueTask<List<DesignContextEvent>> CopyMoveDesignContextChanges(int referenceId, Dictionary<int, bool> substituteIds, int contextId, DateTime date, ServerCallContext context);

        [AttachedTo("ConfirmConflictChanges")]
        public abstract ValueTask ConfirmConflictChanges(int referenceId, List<int> substituteIds, ServerCallContext context);

        [AttachedTo("CheckApplicabilityChangedInContext")]
        public abstract ValueTask<Dictionary<int, int>> CheckApplicabilityChangedInContext(int referenceId, List<int> objectIds, int contextId, ServerCallContext context);

        [AttachedTo("ApplyDesignContextChanges")]
        public abstract ValueTask<List<DesignContextEvent>> ApplyDesignContextChanges(int referenceId, List<int> substituteIds, DateTime date, ServerCallContext context);

        #endregion

        #region FileReferenceCommands

        /// <summary>
        /// The CheckOut, CheckIn and UndoCheckOut operations return the affected objects grouped by
        /// reference.
        /// </summary>
        [AttachedTo("CheckOut")]
        public abstract ValueTask<List<GroupObjects<ReferenceDataObject>>> CheckOut(PacketOperationInfo info, CheckOutParameters checkOutParameters, ServerCallContext context);

        [AttachedTo("CheckIn")]
        public abstract ValueTask<List<GroupObjects<ReferenceDataObject>>> CheckIn(PacketOperationInfo info, CheckInParameters checkInParameters, ServerCallContext context);

        [AttachedTo("UndoCheckOut")]
        public abstract ValueTask<List<GroupObjects<ReferenceDataObject>>> UndoCheckOut(PacketOperationInfo info, ServerCallContext context);

        /// <summary>
        /// restoreDuplicatesMode controls what happens when restored objects collide with existing
        /// ones. GetDuplicateObjectsForRecycleRestore lists those collisions in advance.
        /// </summary>
        [AttachedTo("RestoreRecycleBinWithComment")]
        public abstract ValueTask<List<GroupObjects<ReferenceDataObject>>> RestoreRecycleBinWithComment(PacketOperationInfo info, bool skipLinks, string comment, RestoreDuplicatesMode restoreDuplicatesMode, ServerCallContext context);

        [AttachedTo("GetDuplicateObjectsForRecycleRestore")]
        public abstract ValueTask<List<DuplicateInfo>> GetDuplicateObjectsForRecycleRestore(PacketOperationInfo info, ServerCallContext context);

        [AttachedTo("EmptyRecycleBin")]
        public abstract ValueTask<EmptyRecycleBinResult> EmptyRecycleBin(PacketOperationInfo info, ServerCallContext context);

        [AttachedTo("HasDesktopObjects")]
        public abstract ValueTask<bool> HasDesktopObjects(int[] clientViewIds, ServerCallContext context);

        /// <summary>
        /// Results are streamed as DynamicDataSet chunks through the response writer.
        /// GetDesktopObjectsCount and HasDesktopObjects take the same clientViewIds, so a client
        /// can size or skip the load first.
        /// </summary>
        [AttachedTo("GetDesktopObjects")]
        public abstract ValueTask GetDesktopObjects(int[] clientViewIds, ResponseWriter<DynamicDataSet> response, ServerCallContext context);

        [AttachedTo("GetDesktopObjectsCount")]
        public abstract ValueTask<int> GetDesktopObjectsCount(int[] clientViewIds, ServerCallContext context);

        /// <summary>
        /// Filters by date range, number range and host. Either date may be null.
        /// </summary>
        [AttachedTo("GetChangelists")]
        public abstract ValueTask<List<Changelist>> GetChangelists(int userId, DateTime? fromDateTime, DateTime? toDateTime, int fromNumber, int toNumber,
            string hostName, ChangelistLoadType loadType, ServerCallContext context);

        /// <summary>
        /// Получить список лент изменений объекта
        /// </summary>
        [AttachedTo("GetObjectChangelists")]
        public abstract ValueTask<List<ObjectChangelist>> GetObjectChangelists(int groupId, int objectId, ChangelistLoadType loadType, ServerCallContext context);

        /// <summary>
        /// Получить список измениь объектов в ленте изменений 
        /// </summary>
        [AttachedTo("GetChangelistObjects")]
        public abstract ValueTask<List<ChangelistObject>> GetChangelistObjects(int changelistId, ServerCallContext context);

        [AttachedTo("AddLabel")]
        public abstract ValueTask<List<GroupObjects<ReferenceDataObject>>> AddLabel(PacketOperationInfo info, string label, string comment, ServerCallContext context);

        /// <summary>
        /// This is the form of RestoreRecycleBinWithComment without a comment or duplicate mode.
        /// </summary>
        [AttachedTo("RestoreRecycleBin")]
        public abstract ValueTask<List<GroupObjects<ReferenceDataObject>>> RestoreRecycleBin(PacketOperationInfo info, bool skipLinks, ServerCallContext context);

        /// <summary>
        /// The three Purge operations differ only in the cutoff: none, a version, or an edit date.
        /// withLabel applies to all three.
        /// </summary>
        [AttachedTo("PurgeObjectHistory")]
        public abstract ValueTask<bool> PurgeObjectHistory(PacketOperationInfo info, bool withLabel, ServerCallContext context);

        [AttachedTo("PurgeObjectHistoryBelowVersion")]
        public abstract ValueTask<bool> PurgeObjectHistoryBelowVersion(PacketOperationInfo info, bool withLabel, int version, ServerCallContext context);

        [AttachedTo("PurgeObjectHistoryBelowDateTime")]
        public abstract ValueTask<bool> PurgeObjectHistoryBelowDateTime(PacketOperationInfo info, bool withLabel, DateTime editDateTime, ServerCallContext context);

        [AttachedTo("ClearErrorDesktopObjects")]
        public abstract ValueTask<bool> ClearErrorDesktopObjects(PacketOperationInfo info, ServerCallContext context);

        [AttachedTo("GetErrorDesktopObjects")]
        public abstract ValueTask<List<GroupObjects<ReferenceDataObject>>> GetErrorDesktopObjects(ServerCallContext context);

        #endregion

        #region FormBuilderCommands

        [AttachedTo("GetDialogData")]
        public abstract ValueTask<ParameterGroupDialogData> GetDialogData(int groupId, DialogType type, ServerCallContext context);

        [AttachedTo("GetDialogPageData")]
        public abstract ValueTask<byte[]> GetDialogPageData(int pageId, ServerCallContext context);

        [AttachedTo("SwapDialogGroupPages")]
        public abstract ValueTask SwapDialogGroupPages(int dialogGroupId, int page1, int page2, ServerCallContext context);

        [AttachedTo("SwapDialogGroups")]
        public abstract ValueTask SwapDialogGroups(int group1, int group2, ServerCallContext context);

        [AttachedTo("AddDialogPageToGroup")]
        public abstract ValueTask AddDialogPageToGroup(int groupId, int pageId, ServerCallContext context);

        [AttachedTo("RemoveDialogPageFromGroup")]
        public abstract ValueTask RemoveDialogPageFromGroup(int groupId, int pageId, ServerCallContext context);

        [AttachedTo("SaveDialog")]
        public abstract ValueTask<GuidKey> SaveDialog(Dialog dialog, ServerCallContext context);

        [AttachedTo("DeleteDialog")]
        public abstract ValueTask<bool> DeleteDialog(int id, ServerCallContext context);

        [AttachedTo("SaveDialogGroup")]
        public abstract ValueTask<GuidKey> SaveDialogGroup(DialogGroup group, ServerCallContext context);

        [AttachedTo("DeleteDialogGroup")]
        public abstract ValueTask<bool> DeleteDialogGroup(int id, ServerCallContext context);

        [AttachedTo("SaveDialogPage")]
        public abstract ValueTask<GuidKey> SaveDialogPage(DialogPage page, int groupId, ServerCallContext context);

        [AttachedTo("DeleteDialogPage")]
        public abstract ValueTask<bool> DeleteDialogPage(int id, ServerCallContext context);

        [AttachedTo("GetDialogPageDataXml")]
        public abstract ValueTask<string> GetDialogPageDataXml(int pageId, ServerCallContext context);

        /// <summary>
        /// Keys and values are both page ids grouped in a dictionary. The result is returned as a
        /// Stream.
        /// </summary>
        [AttachedTo("ExportDialogPages")]
        public abstract ValueTask<Stream> ExportDialogPages(Dictionary<int, List<int>> pagesId, ServerCallContext context);

        [AttachedTo("SetDialogPageNativeData")]
        public abstract ValueTask<bool> SetDialogPageNativeData(int pageId, string data, ServerCallContext context);

        [AttachedTo("GetDialogPageNativeData")]
        public abstract ValueTask<string> GetDialogPageNativeData(int pageId, ServerCallContext context);

        [AttachedTo("DialogPageExists")]
        public abstract ValueTask<bool> DialogPageExists(Guid pageGuid, ServerCallContext context);

        #endregion

        #region Encryption

        [AttachedTo("CertificateInUse")]
        public abstract ValueTask<List<EncryptedParameterInfo>> CertificateInUse(Guid certificateGuid, ServerCallContext context);

        [AttachedTo("CloseCertificate")]
        public abstract ValueTask CloseCertificate(Guid certificateGuid, ServerCallContext context);

        [AttachedTo("ApplyCertificates")]
        public abstract ValueTask ApplyCertificates(CertificateSessionItemsCollection certificates, ServerCallContext context);

        /// <summary>
        /// Opens or closes the symmetric key using the named asymmetric key and its password, which
        /// travels in plain form.
        /// </summary>
        [AttachedTo("OpenCloseSymmetricKey")]
        public abstract ValueTask<bool> OpenCloseSymmetricKey(string symmkeyName, string asymmkeyName, string asymmKeyPassword, ServerCallContext context);

        [AttachedTo("AlterAsymmetricKey")]
        public abstract ValueTask AlterAsymmetricKey(string keyName, string oldPassword, string newPassword, ServerCallContext context);

        /// <summary>
        /// Returns two strings for the created pair. DropKeysPair removes it by the same
        /// certificate Guid.
        /// </summary>
        [AttachedTo("CreateKeysPair")]
        public abstract ValueTask<Tuple<string, string>> CreateKeysPair(Guid certificateGuid, string passwordHash, AsymmEncryptionMethod asymmMethod,
            SymmEncryptionMethod symmMethod, ServerCallContext context);

        [AttachedTo("DropKeysPair")]
        public abstract ValueTask DropKeysPair(Guid certificateGuid, ServerCallContext context);

        [AttachedTo("SupportCertificates")]
        public abstract ValueTask<bool> SupportCertificates(ServerCallContext context);

        #endregion

        #region FileReference

        [AttachedTo("SetDefaultFileServer")]
        public abstract ValueTask SetDefaultFileServer(int fileServerId, ServerCallContext context);

        [AttachedTo("DuplicateFile")]
        public abstract ValueTask<ReferenceDataObject> DuplicateFile(CopyObjectsParameters parameters, ServerCallContext context);

        [AttachedTo("RenameFileReferenceFolder")]
        public abstract ValueTask<ReferenceDataObject> RenameFileReferenceFolder(int folderId, string newName, string changelistComment, ServerCallContext context);

        [AttachedTo("MoveFileReferenceFolder")]
        public abstract ValueTask<ReferenceDataObject> MoveFileReferenceFolder(int folderId, int newFolderId, string changelistComment, ServerCallContext context);

        [AttachedTo("MoveFileToFolder")]
        public abstract ValueTask<ReferenceDataObject> MoveFileToFolder(int fileId, int newFolderId, ServerCallContext context);

        /// <summary>
        /// Marked IsOneWayOperation, so it returns no value to the caller. Callers cannot rely on
        /// seeing a failure from this call.
        /// </summary>
        [IsOneWayOperation]
        [AttachedTo("UpdateFileDownloadHistory")]
        public abstract ValueTask UpdateFileDownloadHistory(int[] fileIds, ServerCallContext context);

        /// <summary>
        /// This is also one-way, like UpdateFileDownloadHistory. It takes file keys with download
        /// info instead of bare ids.
        /// </summary>
        [IsOneWayOperation]
        [AttachedTo("UpdateFileKeyDownloadHistory")]
        public abstract ValueTask UpdateFileKeyDownloadHistory(FileKeyDownloadInfo[] fileKeys, ServerCallContext context);

        [AttachedTo("GetLegacySlaveFileInfo")]
        public abstract ValueTask<List<LegacySlaveFileInfo>> GetLegacySlaveFileInfo(Guid masterFileGuid, ServerCallContext context);

        [AttachedTo("GetFileReferenceObjectStorageHistory")]
        public abstract ValueTask<List<FileReferenceObjectVersion>> GetFileReferenceObjectStorageHistory(int objectId, ServerCallContext context);

        [AttachedTo("UpdateFileReferenceObjectVersionStorage")]
        public abstract ValueTask UpdateFileReferenceObjectVersionStorage(int objectId, int objectVersion, int storageId, ServerCallContext context);

        [AttachedTo("GetCheckedOutFileReferenceObjectsWithChangedStorage")]
        public abstract ValueTask<List<int>> GetCheckedOutFileReferenceObjectsWithChangedStorage(List<int> objectIds, ServerCallContext context);

        #endregion

        #region Downloads

        [AttachedTo("GetDownloadsEventDetail")]
        public abstract ValueTask<DownloadsLogEventDetails> GetDownloadsEventDetail(long eventId, ServerCallContext context);

        [AttachedTo("GetDownloadsEventDetails")]
        public abstract ValueTask<DownloadsLogEventDetails[]> GetDownloadsEventDetails(long[] eventIds, ServerCallContext context);

        [AttachedTo("GetDownloadsEventFilterParameters")]
        public abstract ValueTask<DownloadsLogFilterParameters> GetDownloadsEventFilterParameters(ServerCallContext context);

        #endregion

        #region ObjectSearch

        #region Filters

        [AttachedTo("GetFilterFolders")]
        public abstract ValueTask<List<FilterFolder>> GetFilterFolders(string defaultPrivateFolderName, ServerCallContext context);

        [AttachedTo("SaveFilterFolder")]
        public abstract ValueTask<GuidKey> SaveFilterFolder(FilterFolder folder, ServerCallContext context);

        [AttachedTo("DeleteFilterFolder")]
        public abstract ValueTask<bool> DeleteFilterFolder(int folderId, ServerCallContext context);

        [AttachedTo("GetReferenceFilters")]
        public abstract ValueTask<List<Filter>> GetReferenceFilters(int groupId, ServerCallContext context);

        [AttachedTo("GetSearchQueries")]
        public abstract ValueTask<List<Filter>> GetSearchQueries(int filterFolderId, ServerCallContext context);

        [AttachedTo("SaveFilter")]
        public abstract ValueTask<GuidKey> SaveFilter(Filter filter, ServerCallContext context);

        [AttachedTo("DeleteFilter")]
        public abstract ValueTask<bool> DeleteFilter(int filterId, ServerCallContext context);

        #endregion

        #endregion

        #region ImportData

        [AttachedTo("GetImportDataEventFilterParameters")]
        public abstract ValueTask<ImportDataLogFilterParameters> GetImportDataEventFilterParameters(ServerCallContext context);

        #endregion

        #region LicenseManager

        [AttachedTo("GetAvailableProductLicenses")]
        public abstract ValueTask<List<AvailableProductLicense>> GetAvailableProductLicenses(ServerCallContext context);

        [AttachedTo("GetLicenseKeyInfo")]
        public abstract ValueTask<LicenseKeyInfo> GetLicenseKeyInfo(ServerCallContext context);

        [AttachedTo("GetLicenseQuotas")]
        public abstract ValueTask<IReadOnlyCollection<LicenseQuota>> GetLicenseQuotas(ServerCallContext context);

        /// <summary>
        /// Sets the quota count for a user and licence. DeleteQuota removes it entirely.
        /// </summary>
        [AttachedTo("UpdateQuota")]
        public abstract ValueTask<LicenseQuota> UpdateQuota(int userId, LicenseId licenseId, int count, ServerCallContext context);

        [AttachedTo("DeleteQuota")]
        public abstract ValueTask DeleteQuota(int userId, LicenseId licenseId, ServerCallContext context);

        [AttachedTo("ReloadLicenseKey")]
        public abstract ValueTask<ReloadLicenseKeyResult> ReloadLicenseKey(ServerCallContext context);

        #endregion

        #region ObjectExistsCommand

        #region ObjectsQueries

        #region Objects

        /// <summary>
        /// This is a streaming load. GetObjectsCount takes the same masterGroupId and settings and
        /// returns the count separately, so both should apply the same filtering for the count to
        /// match the rows written.
        /// </summary>
        [AttachedTo("GetObjects")]
        public abstract ValueTask GetObjects(int masterGroupId, ObjectLoadSettings settings, ResponseWriter<DynamicDataSet> response, ServerCallContext context);

        /// <summary>
        /// Should count the same set that GetObjects writes for identical arguments.
        /// </summary>
        [AttachedTo("GetObjectsCount")]
        public abstract ValueTask<int> GetObjectsCount(int masterGroupId, ObjectLoadSettings settings, ServerCallContext context);

        /// <summary>
        /// Loads extra parameters for rows the caller already holds in objectTable. The table is
        /// input and the data comes back through the writer.
        /// </summary>
        [AttachedTo("GetObjectsAdditionalParameters")]
        public abstract ValueTask GetObjectsAdditionalParameters(int masterGroupId, DynamicDataTable objectTable, ObjectLoadSettings settings, ResponseWriter<DynamicDataSet> response, ServerCallContext context);

        /// <summary>
        /// Streamed like GetObjects. The count pair GetObjectVersionsCount takes no version
        /// argument.
        /// </summary>
        [AttachedTo("GetObjectVersions")]
        public abstract ValueTask GetObjectVersions(int masterGroupId, int objectId, int version, ObjectLoadSettings settings, ResponseWriter<DynamicDataSet> response, ServerCallContext context);

        [AttachedTo("GetObjectVersionsCount")]
        public abstract ValueTask<int> GetObjectVersionsCount(int masterGroupId, int objectId, ObjectLoadSettings settings, ServerCallContext context);

        #endregion

        #region HierarchyObjects

        /// <summary>
        /// This pairs with GetSimpleHierarchyObjectsCount, which takes the same arguments except
        /// the writer.
        /// </summary>
        [AttachedTo("GetSimpleHierarchyObjects")]
        public abstract ValueTask GetSimpleHierarchyObjects(int masterGroupId, ObjectLoadSettings settings, List<int> objectIds, int inheritanceLevel, ResponseWriter<DynamicDataSet> response, ServerCallContext context);

        [AttachedTo("GetSimpleHierarchyObjectsCount")]
        public abstract ValueTask<int> GetSimpleHierarchyObjectsCount(int masterGroupId, ObjectLoadSettings settings, List<int> objectIds, int inheritanceLevel, ServerCallContext context);


        /// <summary>
        /// This pairs with GetComplexHierarchyObjectsCount, which takes the same arguments except
        /// the writer.
        /// </summary>
        [AttachedTo("GetComplexHierarchyObjects")]
        public abstract ValueTask GetComplexHierarchyObjects(int masterGroupId, int hierarchyGroupId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel, ResponseWriter<DynamicDataSet> response, ServerCallContext context);
      
        [AttachedTo("GetComplexHierarchyObjectsCount")]
        public abstract ValueTask<int> GetComplexHierarchyObjectsCount(int masterGroupId, int hierarchyGroupId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel, ServerCallContext context);
      
        /// <summary>
        /// This is the instance-mode variant of GetComplexHierarchyObjects and adds
        /// parentInstanceId. Its count pair follows below.
        /// </summary>
        [AttachedTo("GetComplexHierarchyObjectsWithInstanceMode")]
        public abstract ValueTask GetComplexHierarchyObjectsWithInstanceMode(int masterGroupId, int hierarchyGroupId, int parentInstanceId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel, ResponseWriter<DynamicDataSet> response, ServerCallContext context);

        [AttachedTo("GetComplexHierarchyObjectsWithInstanceModeCount")]
        public abstract ValueTask<int> GetComplexHierarchyObjectsWithInstanceModeCount(int masterGroupId, int hierarchyGroupId, int parentInstanceId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel, ServerCallContext context);

        #endregion

        #region Sources

        /// <summary>
        /// This pairs with GetLinkedObjectsCount, which takes the same arguments except the writer.
        /// </summary>
        [AttachedTo("GetLinkedObjects")]
        public abstract ValueTask GetLinkedObjects(int masterGroupId, bool hierarchy, ObjectLoadSettings settings, IReadOnlyCollection<int> masterIds, List<int> linkPath, ResponseWriter<DynamicDataSet> response, ServerCallContext context);

        [AttachedTo("GetLinkedObjectsCount")]
        public abstract ValueTask<int> GetLinkedObjectsCount(int masterGroupId, bool hierarchy, ObjectLoadSettings settings, IReadOnlyCollection<int> masterIds, List<int> linkPath, ServerCallContext context);

        /// <summary>
        /// This pairs with GetAnyReferenceLinkMasterObjectsCount, which takes the same arguments
        /// except the writer.
        /// </summary>
        [AttachedTo("GetAnyReferenceLinkMasterObjects")]
        public abstract ValueTask GetAnyReferenceLinkMasterObjects(int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings, ResponseWriter<DynamicDataSet> response, ServerCallContext context);

        [AttachedTo("GetAnyReferenceLinkMasterObjectsCount")]
        public abstract ValueTask<int> GetAnyReferenceLinkMasterObjectsCount(int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings, ServerCallContext context);

        #endregion

        #region ReferenceData

        [AttachedTo("GetLinkReferenceData")]
        public abstract ValueTask<ReferenceDataObjectCollection> GetLinkReferenceData(int masterGroupId, int linkGroupId, DataLoadSettings settings, int masterRecordId, ServerCallContext context);

        /// <summary>
        /// When lockObject is true, the object is loaded with a lock that UpdateReferenceData or
        /// UnlockReferenceData can release.
        /// </summary>
        [AttachedTo("GetReferenceDataObject")]
        public abstract ValueTask<ReferenceDataObject> GetReferenceDataObject(int groupId, GuidKey objectKey, DataLoadSettings settings, bool lockObject, ServerCallContext context);

        /// <summary>
        /// This is the batch form of GetReferenceDataObject. The result is keyed by int, not by the
        /// GuidKey passed in.
        /// </summary>
        [AttachedTo("GetReferenceDataObjects")]
        public abstract ValueTask<Dictionary<int, ReferenceDataObject>> GetReferenceDataObjects(int groupId, GuidKey[] objectKeys, DataLoadSettings settings, bool lockObject, ServerCallContext context);

        [AttachedTo("CheckExistsReferenceDataObject")]
        public abstract ValueTask<bool> CheckExistsReferenceDataObject(int groupId, GuidKey objectKey, bool isPrototype, ServerCallContext context);

        #endregion

        #region Parameters

        [AttachedTo("GetObjectParameterValue")]
        public abstract ValueTask<DynamicData> GetObjectParameterValue(int groupId, int objectId, int loadVersion, int parameterId, ServerCallContext context);

        [AttachedTo("GetObjectParameterValues")]
        public abstract ValueTask<Dictionary<int, DynamicData>> GetObjectParameterValues(int groupId, int objectId, int loadVersion, int[] parameterIds, ServerCallContext context);

        [AttachedTo("GetHierarchyLinkParameterValue")]
        public abstract ValueTask<DynamicData> GetHierarchyLinkParameterValue(int groupId, int hierarchyLinkId, int parameterId, ServerCallContext context);

        [AttachedTo("GetHierarchyLinkParameterValues")]
        public abstract ValueTask<Dictionary<int, DynamicData>> GetHierarchyLinkParameterValues(int groupId, int hierarchyLinkId, int[] parameterIds, ServerCallContext context);

        #endregion

        [AttachedTo("ObjectHasLink")]
        public abstract ValueTask<bool> ObjectHasLink(int referenceId, int objectId, bool loadDeleted, List<int> relations, ServerCallContext context);

        [AttachedTo("ObjectHasLinkGuid")]
        public abstract ValueTask<bool> ObjectHasLinkGuid(int referenceId, int objectId, bool loadDeleted, List<Guid> relations, ServerCallContext context);

        [AttachedTo("GetObjectsHasChildren")]
        public abstract ValueTask<DynamicDataTable> GetObjectsHasChildren(int groupId, ObjectLoadSettings settings, List<int> objectIds, ServerCallContext context);

        [AttachedTo("CheckUnique")]
        public abstract ValueTask<UniqueIndexCheckError> CheckUnique(ReferenceDataObject data, ServerCallContext context);

        [AttachedTo("CheckUniqueObjects")]
        public abstract ValueTask<List<UniqueIndexCheckError>> CheckUniqueObjects(ReferenceDataObjectCollection dataObjects, ServerCallContext context);

        #endregion

        #region Entity

        /// <summary>
        /// This pairs with GetEntitiesCount, which takes the same settings.
        /// </summary>
        [AttachedTo("GetEntities")]
        public abstract ValueTask GetEntities(EntityLoadSettings settings, ResponseWriter<DynamicDataSet> response, ServerCallContext context);

        [AttachedTo("GetEntitiesCount")]
        public abstract ValueTask<int> GetEntitiesCount(EntityLoadSettings settings, ServerCallContext context);

        /// <summary>
        /// Streams linked entities. Unlike GetLinkedObjects, there is no count pair here.
        /// </summary>
        [AttachedTo("GetLinkEntities")]
        public abstract ValueTask GetLinkEntities(bool hierarchy, EntityLoadSettings settings, IReadOnlyCollection<int> masterIds, List<int> path, ResponseWriter<DynamicDataSet> response, ServerCallContext context);

        #endregion

        #region PrivateFolder

        [AttachedTo("GetPrivateFolder")]
        public abstract ValueTask<ReferenceDataObject> GetPrivateFolder(int referenceId, int userId, DataLoadSettings loadSettings, ServerCallContext context);

        #endregion

        #region ProductStructure

        [AttachedTo("GetEntrancesInStructures")]
        public abstract ValueTask<int[]> GetEntrancesInStructures(int objectId, ServerCallContext context);

        [AttachedTo("GetExcludedLinks")]
        public abstract ValueTask<List<Guid>> GetExcludedLinks(int productStructureId, ServerCallContext context);

        #endregion

        #region ReferenceDescription

        #region ToleranceInfo


        [AttachedTo("GetToleranceLetters")]
        public abstract ValueTask<List<string>> GetToleranceLetters(int group, ServerCallContext context);

        [AttachedTo("GetToleranceDigits")]
        public abstract ValueTask<List<int>> GetToleranceDigits(int group, ServerCallContext context);

        /// <summary>
        /// Digits for the given dimension and letter in this group that are already in use.
        /// </summary>
        [AttachedTo("GetToleranceDigitsInUse")]
        public abstract ValueTask<List<int>> GetToleranceDigitsInUse(double dimension, string letter, int group, ServerCallContext context);

        [AttachedTo("GetTolerance")]
        public abstract ValueTask<Tolerance> GetTolerance(double dimension, string letter, int digit, int group, ServerCallContext context);


        #endregion

        [AttachedTo("GetSelectionObjectRank")]
        public abstract ValueTask<int> GetSelectionObjectRank(int referenceId, int objectId, string contextName, ServerCallContext context);

        #endregion

        #region Logs

        /// <summary>
        /// Log rows are streamed as DynamicDataTable rather than DynamicDataSet. The same
        /// LogManagerType selects the log in GetLogFieldValue, WriteLogs and CleanLogs.
        /// </summary>
        [AttachedTo("GetLogs")]
        public abstract ValueTask GetLogs(LogManagerType type, LogLoadSettings settings, ResponseWriter<DynamicDataTable> response, ServerCallContext context);

        [AttachedTo("GetLogFieldValue")]
        public abstract ValueTask<DynamicData> GetLogFieldValue(LogManagerType type, long id, string fieldName, ServerCallContext context);

        [AttachedTo("WriteLogs")]
        public abstract ValueTask WriteLogs(LogManagerType type, DynamicDataTable logs, ServerCallContext context);

        [AttachedTo("ExportLog")]
        public abstract ValueTask ExportLog(ExportLogEventsSettings exportLogSettings, ServerCallContext context);

        [AttachedTo("ImportLog")]
        public abstract ValueTask ImportLog(ImportLogEventsSettings importLogSettings, ServerCallContext context);

        [AttachedTo("CleanLogs")]
        public abstract ValueTask CleanLogs(LogManagerType type, LogCleanSettings settings, ServerCallContext context);

        /// <summary>
        /// Streams the cleanup history for the log selected by type, with the same settings type as
        /// GetLogs.
        /// </summary>
        [AttachedTo("GetCleanLogsHistory")]
        public abstract ValueTask GetCleanLogsHistory(LogManagerType type, LogLoadSettings settings, ResponseWriter<DynamicDataTable> response, ServerCallContext context);

        #region MacroRunLog

        [AttachedTo("MacroRunLogEvent")]
        public abstract ValueTask MacroRunLogEvent(MacroRunLogEventObject eventObject, ServerCallContext context);

        [AttachedTo("GetMacroRunEventFilterParameters")]
        public abstract ValueTask<MacroRunLogFilterParameters> GetMacroRunEventFilterParameters(ServerCallContext context);

        #endregion

        #endregion

        #region Parameters

        [AttachedTo("SaveParameterInfo")]
        public abstract ValueTask<ParameterInfo> SaveParameterInfo(ParameterInfo info, ServerCallContext context);

        [AttachedTo("DeleteParameterInfo")]
        public abstract ValueTask DeleteParameterInfo(int parameterId, ServerCallContext context);

        [AttachedTo("AttachExtendedParameterToGroup")]
        public abstract ValueTask<ExtendedParameterInfo> AttachExtendedParameterToGroup(int parameterId, int parameterGroupId, int classId, ServerCallContext context);

        [AttachedTo("DetachExtendedParameterFromGroup")]
        public abstract ValueTask<bool> DetachExtendedParameterFromGroup(int parameterId, int parameterGroupId, int classId, ServerCallContext context);

        [AttachedTo("GetExtendedParameterInfo")]
        public abstract ValueTask<ExtendedParameterInfo> GetExtendedParameterInfo(int parameterId, ServerCallContext context);

        [AttachedTo("GetAliasedParameterInfo")]
        public abstract ValueTask<AliasedParameterInfo> GetAliasedParameterInfo(int aliasedParameterId, ServerCallContext context);

        [AttachedTo("GetExtendedParametersInfo")]
        public abstract ValueTask<ParameterInfoCollection> GetExtendedParametersInfo(List<int> parameterIds, ServerCallContext context);

        [AttachedTo("GetExtendedParameters")]
        public abstract ValueTask<ParameterInfoCollection> GetExtendedParameters(ServerCallContext context);

        [AttachedTo("ReadExtendedParameters")]
        public abstract ValueTask<ParameterInfoCollection> ReadExtendedParameters(ServerCallContext context);

        [AttachedTo("ReadExtendedParametersAliases")]
        public abstract ValueTask<List<ExtendedParameterReferenceLink>> ReadExtendedParametersAliases(ServerCallContext context);

        [AttachedTo("GetPlugins")]
        public abstract ValueTask<List<PluginInfo>> GetPlugins(ServerCallContext context);

        #endregion

        #region Revision

        #region Commands

        /// <summary>
        /// isLastRevision marks the given object version as the latest revision of the logical
        /// object.
        /// </summary>
        [AttachedTo("UseObjectAsRevision")]
        public abstract ValueTask UseObjectAsRevision(int referenceId, int objectId, int objectVersion, Guid logicalObjectGuid, string newRevisionName,
            bool isLastRevision, ServerCallContext context);

        [AttachedTo("GetExistingRevisionNames")]
        public abstract ValueTask<Dictionary<Guid, List<string>>> GetExistingRevisionNames(int referenceId, List<Guid> logicalObjectGuids,
            bool actualVersionsOnly, ServerCallContext context);

        #endregion

        #endregion

        [AttachedTo("NeedUpdateLastRevisionNames")]
        public abstract ValueTask<List<Guid>> NeedUpdateLastRevisionNames(int referenceId, IReadOnlyCollection<Guid> logicalObjectGuids, ServerCallContext context);

        /// <summary>
        /// Maps each logical object Guid to its new last revision name. NeedUpdateLastRevisionNames
        /// tells which Guids need this.
        /// </summary>
        [AttachedTo("UpdateLastRevisionNames")]
        public abstract ValueTask UpdateLastRevisionNames(int referenceId, Dictionary<Guid, string> objectsLastRevisionNames, ServerCallContext context);

        [AttachedTo("SetRevisionActuality")]
        public abstract ValueTask<bool> SetRevisionActuality(int referenceId, int objectId, bool isActualRevision, ServerCallContext context);

        [AttachedTo("GetRevisionsToRename")]
        public abstract ValueTask<List<RevisionNameChange>> GetRevisionsToRename(int referenceId, int classId, ServerCallContext context);

        [AttachedTo("RenameRevisions")]
        public abstract ValueTask<bool> RenameRevisions(int referenceId, List<RevisionNameChange> revisionNamesChanges, ServerCallContext context);

        [AttachedTo("CheckUsingRevisionNamingRule")]
        public abstract ValueTask<List<int>> CheckUsingRevisionNamingRule(Guid ruleGuid, ServerCallContext context);

        #endregion

        #region ServerTask          

        [AttachedTo("GetServerTask")]
        public abstract ValueTask<ServerTask> GetServerTask(GuidKey key, ServerCallContext context);

        /// <summary>
        /// Server tasks are streamed as a table. GetServerTask returns a single task by key.
        /// </summary>
        [AttachedTo("GetServerTasks")]
        public abstract ValueTask GetServerTasks(ServerTaskLoadSettings settings, ResponseWriter<DynamicDataTable> response, ServerCallContext context);

        [AttachedTo("SaveServerTask")]
        public abstract ValueTask<GuidKey> SaveServerTask(ServerTask task, ServerCallContext context);

        [AttachedTo("DeleteServerTask")]
        public abstract ValueTask<bool> DeleteServerTask(int id, ServerCallContext context);

        [AttachedTo("DeleteServerTasks")]
        public abstract ValueTask<bool> DeleteServerTasks(int[] ids, ServerCallContext context);        

        #endregion

        #region ServerEventHandlers

        #region Set

        [AttachedTo("GetServerEventHandlers")]
        public abstract ValueTask<List<ServerEventHandler>> GetServerEventHandlers(ServerCallContext context);

        [AttachedTo("SaveServerEventHandler")]
        public abstract ValueTask<ServerEventHandlerSaveResult> SaveServerEventHandler(ServerEventHandler eventHandler, ServerCallContext context);

        [AttachedTo("DeleteServerEventHandler")]
        public abstract ValueTask<bool> DeleteServerEventHandler(Guid eventHandler, ServerCallContext context);

        /// <summary>
        /// Returns a Stream. ImportServerEventHandlers is its counterpart.
        /// </summary>
        [AttachedTo("ExportServerEventHandlers")]
        public abstract ValueTask<Stream> ExportServerEventHandlers(List<Guid> ids, ServerCallContext context);

        /// <summary>
        /// Takes a Stream produced in the ExportServerEventHandlers format.
        /// </summary>
        [AttachedTo("ImportServerEventHandlers")]
        public abstract ValueTask<List<ServerEventHandler>> ImportServerEventHandlers(Stream data, ServerCallContext context);

        /// <summary>
        /// Returns events raised relative to the given time.
        /// </summary>
        [AttachedTo("GetRaisedServerEvents")]
        public abstract ValueTask<List<RaisedServerEvent>> GetRaisedServerEvents(DateTime dateTime, ServerCallContext context);

        [AttachedTo("GetNewOnsetDateRaisedEvents")]
        public abstract ValueTask<List<RaisedServerEvent>> GetNewOnsetDateRaisedEvents(ServerCallContext context);
        #endregion

        #endregion

        #region SessionLog

        [AttachedTo("GetSessionEventDetail")]
        public abstract ValueTask<SessionLogEventDetails> GetSessionEventDetail(long eventId, ServerCallContext context);

        [AttachedTo("GetSessionEventDetails")]
        public abstract ValueTask<SessionLogEventDetails[]> GetSessionEventDetails(long[] eventIds, ServerCallContext context);

        [AttachedTo("GetSessionEventFilterParameters")]
        public abstract ValueTask<SessionLogFilterParameters> GetSessionEventFilterParameters(ServerCallContext context);

        #endregion

        #region Signature


        #region Commands

        [AttachedTo("GetSignatureTypes")]
        public abstract ValueTask<List<SignatureType>> GetSignatureTypes(ServerCallContext context);

        [AttachedTo("GetSignatureType")]
        public abstract ValueTask<SignatureType> GetSignatureType(GuidKey key, ServerCallContext context);

        [AttachedTo("FindSignatureType")]
        public abstract ValueTask<SignatureType> FindSignatureType(string signatureType, ServerCallContext context);

        [AttachedTo("AddSignatureType")]
        public abstract ValueTask<GuidKey> AddSignatureType(SignatureType signType, ServerCallContext context);

        [AttachedTo("EditSignatureType")]
        public abstract ValueTask<bool> EditSignatureType(SignatureType signType, ServerCallContext context);

        [AttachedTo("DelSignatureType")]
        public abstract ValueTask<bool> DelSignatureType(int key, ServerCallContext context);

        [AttachedTo("IsSignatureTypeInUse")]
        public abstract ValueTask<bool> IsSignatureTypeInUse(int key, ServerCallContext context);

        [AttachedTo("AddSignature")]
        public abstract ValueTask<Signature> AddSignature(Signature sign, ServerCallContext context);

        [AttachedTo("EditSignature")]
        public abstract ValueTask<Signature> EditSignature(Signature sign, ServerCallContext context);

        [AttachedTo("UpdateDateOfSignature")]
        public abstract ValueTask<Signature> UpdateDateOfSignature(Signature sign, ServerCallContext context);

        [AttachedTo("CreateNewVersionOfSignature")]
        public abstract ValueTask<Signature> CreateNewVersionOfSignature(Signature sign, ServerCallContext context);

        [AttachedTo("DelSignature")]
        public abstract ValueTask<bool> DelSignature(Signature sign, ServerCallContext context);

        [AttachedTo("GetSignatures")]
        public abstract ValueTask<List<Signature>> GetSignatures(int referenceId, int objectId, int objectVersion, ServerCallContext context);

        /// <summary>
        /// The objects are passed as a data set and the signatures come back keyed by int.
        /// </summary>
        [AttachedTo("GetObjectsSignatures")]
        public abstract ValueTask<Dictionary<int, SignatureCollection>> GetObjectsSignatures(DynamicDataSet objectTables, ServerCallContext context);

        /// <summary>
        /// When setNotActual is set, signatures are marked not actual rather than removed.
        /// </summary>
        [AttachedTo("ClearSignatures")]
        public abstract ValueTask<bool> ClearSignatures(int referenceId, int objectId, int objectVersion, bool setNotActual, ServerCallContext context);

        /// <summary>
        /// When clearDestSignatures is set, the destination's signatures are cleared before the
        /// copy. Source and destination are each given by object id and version.
        /// </summary>
        [AttachedTo("CopyObjectSignatures")]
        public abstract ValueTask CopyObjectSignatures(int referenceId, bool clearDestSignatures, int sourceObjectId, int sourceObjectVersion, int destObjectId, int destObjectVersion, ServerCallContext context);

        #endregion

        #endregion

        #region Stage

        [AttachedTo("GetSchemes")]
        public abstract ValueTask<SchemeData> GetSchemes(List<int> ids, ServerCallContext context);


        [AttachedTo("SaveScheme")]
        public abstract ValueTask<GuidKey> SaveScheme(Scheme scheme, ServerCallContext context);

        [AttachedTo("DeleteScheme")]
        public abstract ValueTask<bool> DeleteScheme(int schemeId, ServerCallContext context);

        [AttachedTo("GetStages")]
        public abstract ValueTask<List<Stage>> GetStages(int groupId, ServerCallContext context);

        [AttachedTo("GetStage")]
        public abstract ValueTask<Stage> GetStage(GuidKey key, ServerCallContext context);

        [AttachedTo("FindStage")]
        public abstract ValueTask<Stage> FindStage(string stage, ServerCallContext context);

        [AttachedTo("SaveStage")]
        public abstract ValueTask<GuidKey> SaveStage(Stage stage, ServerCallContext context);

        [AttachedTo("DeleteStage")]
        public abstract ValueTask<bool> DeleteStage(int stageId, ServerCallContext context);

        /// <summary>
        /// Moves objects, grouped by reference, to one stage. checkTransitions decides how
        /// transitions are checked before the move.
        /// </summary>
        [AttachedTo("SetObjectsStage")]
        public abstract ValueTask<SetObjectsStageResult> SetObjectsStage(List<GroupObjects<int>> objects,
            int stageId, string comment, TransitionCheckType checkTransitions, ServerCallContext context);


        [AttachedTo("GetObjectStagesHistory")]
        public abstract ValueTask<IReadOnlyList<ObjectStageData>> GetObjectStagesHistory(int referenceId, int objectId, ServerCallContext context);

        [AttachedTo("GetStagesEventFilterParameters")]
        public abstract ValueTask<StagesLogFilterParameters> GetStagesEventFilterParameters(ServerCallContext context);

        #endregion

        #region References

        #region ReferenceCatalog

        [AttachedTo("GetReferenceCatalog")]
        public abstract ValueTask<List<ReferenceCatalogFolder>> GetReferenceCatalog(ServerCallContext context);

        [AttachedTo("SaveReferenceCatalogFolder")]
        public abstract ValueTask<GuidKey> SaveReferenceCatalogFolder(ReferenceCatalogFolder folder, ServerCallContext context);

        [AttachedTo("DeleteReferenceCatalogFolder")]
        public abstract ValueTask<bool> DeleteReferenceCatalogFolder(GuidKey key, ServerCallContext context);

        [AttachedTo("MoveReferenceCatalogFolder")]
        public abstract ValueTask MoveReferenceCatalogFolder(int folderId, int newParentFolderId, ServerCallContext context);

        [AttachedTo("MoveReferenceCatalogItem")]
        public abstract ValueTask MoveReferenceCatalogItem(int groupId, int folderId, ServerCallContext context);

        #endregion

        #region ReferenceDescription

        [AttachedTo("GetReferenceClasses")]
        public abstract ValueTask<ReferenceClassesInfo> GetReferenceClasses(int groupId, ServerCallContext context);

        [AttachedTo("SaveClassObject")]
        public abstract ValueTask<GuidKey> SaveClassObject(ClassObject classObject, ClassObjectChanges changes, ServerCallContext context);

        [AttachedTo("DeleteClassObject")]
        public abstract ValueTask<bool> DeleteClassObject(GuidKey key, ServerCallContext context);

        [AttachedTo("GetParameterGroup")]
        public abstract ValueTask<ParameterGroup> GetParameterGroup(Guid guid, bool parameters, ServerCallContext context);

        [AttachedTo("GetParameterGroupByParameter")]
        public abstract ValueTask<ParameterGroup> GetParameterGroupByParameter(int parameterId, bool parameters, ServerCallContext context);

        [AttachedTo("GetReferenceDescription")]
        public abstract ValueTask<ParameterGroupCollection> GetReferenceDescription(GuidKey rootGroupKey, bool parameters, ServerCallContext context);

        [AttachedTo("GetReferencesDescription")]
        public abstract ValueTask<Dictionary<GuidKey, ParameterGroupCollection>> GetReferencesDescription(List<GuidKey> rootGroupKeys, bool parameters, ServerCallContext context);

        /// <summary>
        /// classId and folderId are optional and may be null.
        /// </summary>
        [AttachedTo("SaveParameterGroup")]
        public abstract ValueTask<ParameterGroup> SaveParameterGroup(ParameterGroup group, int? classId, int? folderId, ServerCallContext context);

        [AttachedTo("DeleteParameterGroup")]
        public abstract ValueTask DeleteParameterGroup(int groupId, ServerCallContext context);

        [AttachedTo("SaveIndex")]
        public abstract ValueTask<GuidKey> SaveIndex(Index index, ServerCallContext context);

        [AttachedTo("DeleteIndex")]
        public abstract ValueTask<bool> DeleteIndex(int groupId, int indexId, ServerCallContext context);

        [AttachedTo("SetReferenceActivityStatus")]
        public abstract ValueTask SetReferenceActivityStatus(int groupId, bool active, ServerCallContext context);

        [AttachedTo("SaveParameterListValues")]
        public abstract ValueTask SaveParameterListValues(int parameterId, ParameterListValueCollection values, ServerCallContext context);

        [AttachedTo("SaveEventHandler")]
        public abstract ValueTask<int> SaveEventHandler(ParameterGroupEventHandler handler, ServerCallContext context);

        [AttachedTo("DeleteEventHandler")]
        public abstract ValueTask<bool> DeleteEventHandler(int id, ServerCallContext context);

        [AttachedTo("SaveUserEvent")]
        public abstract ValueTask<int> SaveUserEvent(ParameterGroupEvent groupEvent, ServerCallContext context);

        [AttachedTo("DeleteUserEvent")]
        public abstract ValueTask<bool> DeleteUserEvent(int id, ServerCallContext context);

        #endregion

        #region ReferenceIcon

        [AttachedTo("GetIcon")]
        public abstract ValueTask<byte[]> GetIcon(IconType type, int objectId, ServerCallContext context);

        [AttachedTo("GetIcons")]
        public abstract ValueTask<Dictionary<int, byte[]>> GetIcons(IconType type, ICollection<int> objectIds, ServerCallContext context);

        [AttachedTo("GetIconsByGuid")]
        public abstract ValueTask<Dictionary<Guid, byte[]>> GetIconsByGuid(IconType type, ICollection<Guid> objectGuids, ServerCallContext context);

        #endregion

        #region ReferenceSecurity

        [AttachedTo("GetAccessFilters")]
        public abstract ValueTask<List<AccessFilter>> GetAccessFilters(int referenceId, bool currentUser, ServerCallContext context);

        [AttachedTo("SaveAccessFilters")]
        public abstract ValueTask SaveAccessFilters(int referenceId, List<AccessFilter> filters, ServerCallContext context);

        #endregion

        #region ReferenceSettings
        
        [AttachedTo("GetClassGroupSettings")]
        public abstract ValueTask<ClassGroupSettings> GetClassGroupSettings(int classId, int groupId, Guid settingsId, ServerCallContext context);

        [AttachedTo("SetClassGroupSettings")]
        public abstract ValueTask<bool> SetClassGroupSettings(ClassGroupSettings settings, ServerCallContext context);
        #endregion

        #region ReferenceEventHandler

        /// <summary>
        /// inherit is nullable, which allows a third state besides true and false.
        /// </summary>
        [AttachedTo("SetEventHandlersInheritance")]
        public abstract ValueTask SetEventHandlersInheritance(int groupId, int classObjectId, int eventId, bool? inherit, ServerCallContext context);
        #endregion

        #region UpdateGroupProperties

        [AttachedTo("IsLinkAlreadyAssymetric")]
        public abstract ValueTask<bool> IsLinkAlreadyAssymetric(int groupId, ServerCallContext context);
        #endregion

        #region Signing

        [AttachedTo("GetSigningParametersData")]
        public abstract ValueTask<string> GetSigningParametersData(int groupId, int classId, ServerCallContext context);
        #endregion
        #region Set

        [AttachedTo("SetSigningParametersData")]
        public abstract ValueTask<bool> SetSigningParametersData(int groupId, int classId, string signingParametersData, ServerCallContext context);
        #endregion

        #region SQLIndexes

        [AttachedTo("GetIndexes")]
        public abstract ValueTask<List<TableIndex>> GetIndexes(int groupId, ServerCallContext context);

        #endregion

        #region StructureLog

        #region StructurePanel

        [AttachedTo("GetStructureEventDetail")]
        public abstract ValueTask<StructureLogEventDetails> GetStructureEventDetail(long eventId, ServerCallContext context);

        [AttachedTo("GetStructureEventDetails")]
        public abstract ValueTask<StructureLogEventDetails[]> GetStructureEventDetails(long[] eventIds, ServerCallContext context);

        #endregion

        [AttachedTo("GetStructureEventFilterParameters")]
        public abstract ValueTask<StructureLogFilterParameters> GetStructureEventFilterParameters(ServerCallContext context);


        #endregion

        #region SystemLog

        #region SystemPanel

        [AttachedTo("GetSystemLogEvents")]
        public abstract ValueTask<SystemLogEvent[]> GetSystemLogEvents(SystemLogEventFilter filter, ServerCallContext context);

        [AttachedTo("GetSystemLogEventDetail")]
        public abstract ValueTask<SystemLogEventDetails> GetSystemLogEventDetail(long eventId, ServerCallContext context);

        [AttachedTo("GetSystemLogEventDetails")]
        public abstract ValueTask<SystemLogEventDetails[]> GetSystemLogEventDetails(long[] eventIds, ServerCallContext context);

        [AttachedTo("GetSystemLogEventFilterParameters")]
        public abstract ValueTask<SystemLogFilterParameters> GetSystemLogEventFilterParameters(ServerCallContext context);

        #endregion

        #endregion

        #region UpdatesLog

        [AttachedTo("GetUpdatesLogActionsApplied")]
        public abstract ValueTask<UpdatesLogActionApplied[]> GetUpdatesLogActionsApplied(long eventId, ServerCallContext context);

        #endregion

        #region VersionDeleting

        /// <summary>
        /// Uses editDateTime together with the version to tell whether the caller's copy is still
        /// the actual one.
        /// </summary>
        [AttachedTo("CheckIsObjectVersionActual")]
        public abstract ValueTask<bool> CheckIsObjectVersionActual(int groupId, int objectId, int version, DateTime editDateTime, ServerCallContext context);

        [AttachedTo("DeleteObjectsVersion")]
        public abstract ValueTask<bool> DeleteObjectsVersion(int groupId, List<ObjectVersion> objectsWithVersion, ServerCallContext context);

        #endregion

        #region View

        #region Settings

        /// <summary>
        /// When search is true, the settings passed in act as the lookup key for the stored
        /// settings.
        /// </summary>
        [AttachedTo("GetSettings")]
        public abstract ValueTask<Settings> GetSettings(Settings settings, bool search, ServerCallContext context);

        /// <summary>
        /// A view is narrowed by reference, interface, application, context, object, folder and
        /// user all at once.
        /// </summary>
        [AttachedTo("GetViews")]
        public abstract ValueTask<List<Settings>> GetViews(int groupId, string interfaceName, string application, string contextName, int objectId, Guid folderGuid, int userId, ServerCallContext context);

        [AttachedTo("GetAllViews")]
        public abstract ValueTask<List<Settings>> GetAllViews(int groupId, ServerCallContext context);

        [AttachedTo("ApplyView")]
        public abstract ValueTask<string> ApplyView(Settings settings, Guid viewId, ServerCallContext context);

        [AttachedTo("GetViewData")]
        public abstract ValueTask<string> GetViewData(Guid viewId, ServerCallContext context);

        /// <summary>
        /// When updateData is true, the stored data is written as well. The result is the settings
        /// Guid.
        /// </summary>
        [AttachedTo("SaveSettings")]
        public abstract ValueTask<Guid> SaveSettings(Settings settings, bool updateData, ServerCallContext context);

        [AttachedTo("DeleteSettings")]
        public abstract ValueTask<bool> DeleteSettings(Guid id, ServerCallContext context);

        [AttachedTo("ClearUserSettings")]
        public abstract ValueTask ClearUserSettings(List<int> users, string application, ServerCallContext context);

        [AttachedTo("ClearReferenceUsersSettings")]
        public abstract ValueTask ClearReferenceUsersSettings(int groupId, bool clearViews, ServerCallContext context);

        [AttachedTo("ClearReferenceUserWebSettings")]
        public abstract ValueTask ClearReferenceUserWebSettings(int groupId, int userId, Guid configId, ServerCallContext context);

        #endregion

        #region WorkingPages

        [AttachedTo("GetWorkingPages")]
        public abstract ValueTask<List<WorkingPage>> GetWorkingPages(List<PageType> pageTypes, ServerCallContext context);

        [AttachedTo("GetWorkingPage")]
        public abstract ValueTask<WorkingPage> GetWorkingPage(GuidKey pageKey, ServerCallContext context);

        [AttachedTo("GetWorkingPageData")]
        public abstract ValueTask<byte[]> GetWorkingPageData(int pageId, ServerCallContext context);

        [AttachedTo("SaveWorkingPage")]
        public abstract ValueTask<GuidKey> SaveWorkingPage(WorkingPage page, ServerCallContext context);

        [AttachedTo("DeleteWorkingPage")]
        public abstract ValueTask<bool> DeleteWorkingPage(int id, ServerCallContext context);

        /// <summary>
        /// orderChange is a relative shift of the page's position, not an absolute order.
        /// </summary>
        [AttachedTo("MoveWorkingPage")]
        public abstract ValueTask<bool> MoveWorkingPage(int pageId, int orderChange, ServerCallContext context);

        /// <summary>
        /// Returns a Stream. ImportWorkingPages is its counterpart.
        /// </summary>
        [AttachedTo("ExportWorkingPages")]
        public abstract ValueTask<Stream> ExportWorkingPages(List<int> pageIds, ServerCallContext context);

        /// <summary>
        /// Takes a Stream produced in the ExportWorkingPages format and returns the pages read from
        /// it.
        /// </summary>
        [AttachedTo("ImportWorkingPages")]
        public abstract ValueTask<List<WorkingPage>> ImportWorkingPages(Stream data, ServerCallContext context);

        [AttachedTo("GetWorkingPageDataXml")]
        public abstract ValueTask<string> GetWorkingPageDataXml(int pageId, ServerCallContext context);

        [AttachedTo("SetWorkingPageDataXml")]
        public abstract ValueTask<bool> SetWorkingPageDataXml(int pageId, string xmlData, ServerCallContext context);

        #endregion

        #endregion

        #endregion
    }
}
