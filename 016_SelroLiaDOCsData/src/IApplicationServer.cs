/*
 * Declares the duplex, session-bound WCF service contract that clients call on the document
 * server. Its operations cover connecting and licensing, reference catalogs and parameter groups,
 * loading and saving objects, packet operations such as check-out and check-in, access rights,
 * encryption keys, views, dialogs, signatures, stages, catalogs, filters, working pages, server
 * tasks and configurations. Every operation declared here except the two one-way calls lists
 * InternalErrorData as a fault, so clients can catch one typed fault for all of them. Several
 * loading operations take a request Guid and return only an int, and the one-way CancelReadObjects
 * takes a Guid of the same name. The interface holds no state, and no call order is expressed in
 * it beyond what its parameters imply.
 */
using System;
using System.Collections.Generic;

using System.ServiceModel;
using System.ServiceModel.Description;

using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data.Catalogs;

namespace SelroLia.DOCs.Data
{
    /// <summary>
    /// The Namespace becomes part of each message's action and element names, so client and server
    /// must use the same value, and changing it breaks existing clients. CallbackContract makes the
    /// contract duplex, so only bindings that support callbacks can host it. SessionMode.Required
    /// makes the host reject bindings that cannot keep a session.
    /// </summary>
    [ServiceContract(Namespace = "http://SelroLiaDOCsServer", CallbackContract = typeof(IApplicationServerCallback), SessionMode = SessionMode.Required)]
    public interface IApplicationServer : ILoggingData
    {
        /// <summary>
        /// The InternalErrorData fault contract lets the server send a typed fault that a WCF
        /// client receives as FaultException&lt;InternalErrorData&gt; rather than an untyped fault.
        /// The same attribute repeats on the operations below so each one can report this error
        /// detail.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool IsAlive();

        /// <summary>
        /// The Obsolete attribute only makes C# callers that compile against this interface get a
        /// warning. The operation stays in the contract and remains callable, and besides
        /// InternalErrorData it can fault with a LicenseId detail.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData)), FaultContract(typeof(LicenseId))]
        [Obsolete]
        void ConnectBySid(string host, int version);

        /// <summary>
        /// Can fail with three typed faults, InternalErrorData, a string array detail or a
        /// LicenseId detail, so a client must catch each FaultException&lt;T&gt; separately to read
        /// the matching detail.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData)), FaultContract(typeof(string[])), FaultContract(typeof(LicenseId))]
        ConnectionResult Connect(ConnectionParameters parameters);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool IsSameHost(string hostNameOrAddress);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ConnectionInfo> GetConnectedUsers();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<AvailableProductLicense> GetAvailableProductLicenses();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        LicenseKeyInfo GetLicenseKeyInfo();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ClientView GetClientView(int id, bool options);

        /// <summary>
        /// The expiration date is a nullable DateTime, so a caller can send null for it. The bool
        /// result is the only success signal apart from a fault.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool ChangePassword(int userId, string oldPassword, string newPassword, DateTime? expirationDate);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetUserBySid(string sid);

        /// <summary>
        /// The skip array is serialized as a whole, so null and an empty array reach the service as
        /// different values.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ClientView> GetClientViews(int[] skip);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void UpdateCurrentUserOptions(ClientView clientView);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ReferenceCatalogFolder> GetReferenceCatalog();

        /// <summary>
        /// Like most Save operations here, this returns a GuidKey for the stored item. Deletes
        /// differ, though: some take a GuidKey and others an int id, so a caller must keep
        /// whichever form the matching delete needs.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveReferenceCatalogFolder(ReferenceCatalogFolder folder);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteReferenceCatalogFolder(GuidKey key);

        /// <summary>
        /// Moves take plain int ids, unlike DeleteReferenceCatalogFolder, which takes a GuidKey.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void MoveReferenceCatalogFolder(int folderId, int newParentFolderId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void MoveReferenceCatalogItem(int groupId, int folderId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ReferenceClassesInfo GetReferenceClasses(int groupId);

        /// <summary>
        /// Takes both the object and a separate ClassObjectChanges value, so the change set travels
        /// alongside the full object in one message.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveClassObject(ClassObject classObject, ClassObjectChanges changes);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteClassObject(GuidKey key);

        /// <summary>
        /// The bool parameters flag appears on both group lookups, one by group Guid and one by
        /// parameter id, so the two can be called with the same choice.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ParameterGroup GetParameterGroup(Guid guid, bool parameters);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ParameterGroup GetParameterGroupByParameter(int parameterId, bool parameters);

        /// <summary>
        /// Takes a GuidKey for the root group, while the single-group lookups above take a Guid or
        /// an int parameter id.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ParameterGroupCollection GetReferenceDescription(GuidKey rootGroupKey, bool parameters);

        /// <summary>
        /// Returns only an int, so loaded objects do not come back through this return value.
        /// CancelReadObjects takes a Guid with the same parameter name, so a caller that may cancel
        /// should keep the Guid it passes here.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetObjects(Guid requestGuid, int masterGroupId, ObjectLoadSettings settings);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetObjectVersions(Guid requestGuid, int masterGroupId, int objectId, ObjectLoadSettings settings);

        /// <summary>
        /// The Count variants take the same filter arguments as their loading twins but no request
        /// Guid, so they are not tied to any request that CancelReadObjects could name.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetObjectVersionsCount(int masterGroupId, int objectId, ObjectLoadSettings settings);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetObjectsCount(int masterGroupId, ObjectLoadSettings settings);

        /// <summary>
        /// Adds an explicit list of object ids and an inheritance level to the usual group and
        /// settings arguments. The Count twin below takes the same values minus the request Guid.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetSimpleHierarchyObjects(Guid requestGuid, int masterGroupId, ObjectLoadSettings settings, List<int> objectIds, int inheritanceLevel);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetSimpleHierarchyObjectsCount(int masterGroupId, ObjectLoadSettings settings, List<int> objectIds, int inheritanceLevel);

        /// <summary>
        /// Narrows loading by a hierarchy group id and a list of parent record ids, and is paired
        /// with a Count variant of the same shape.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetComplexHierarchyObjects(Guid requestGuid, int masterGroupId, int hierarchyGoupId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetComplexHierarchyObjectsCount(int masterGroupId, int hierarchyGoupId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel);

        /// <summary>
        /// Unlike its request-Guid siblings, this returns a LinkedObjectsLoadResult instead of an
        /// int. The linkPath list is passed along with the master ids.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        LinkedObjectsLoadResult GetLinkedObjects(Guid requestGuid, int masterGroupId, ObjectLoadSettings settings, List<int> masterIds, List<int> linkPath);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetLinkedObjectsCount(int masterGroupId, ObjectLoadSettings settings, List<int> masterIds, List<int> linkPath);

        /// <summary>
        /// Identifies the slave side by both group id and object id, besides the master group and
        /// link ids.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetAnyReferenceLinkMasterObjects(Guid requestGuid, int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetAnyReferenceLinkMasterObjectsCount(int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ReferenceDataObjectCollection GetLinkReferenceData(int masterGroupId, int linkGroupId, DataLoadSettings settings, int masterRecordId);

        /// <summary>
        /// The lockObject flag sits on both reads and creates. SaveReferenceData has an
        /// unlockObject flag, and UnlockReferenceData is a separate call taking group and object
        /// ids.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ReferenceDataObject GetReferenceDataObject(int groupId, GuidKey objectKey, DataLoadSettings settings, bool lockObject);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        DynamicData GetObjectParameterValue(int groupId, int objectId, int parameterId);

        /// <summary>
        /// The batch form returns a dictionary keyed by int, one entry per value returned. The
        /// single form above returns one DynamicData.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Dictionary<int, DynamicData> GetObjectParameterValues(int groupId, int objectId, int[] parameterIds);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ReferenceDataObject CreateReferenceData(int groupId, ReferenceDataObject data, DataLoadSettings settings, bool lockObject);

        /// <summary>
        /// Besides InternalErrorData, saving can fault with ObjectNotUniqueError. CheckUnique below
        /// instead returns a UniqueIndexCheckError as a normal result, so a caller can test
        /// uniqueness without catching a fault.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData)), FaultContract(typeof(ObjectNotUniqueError))]
        ReferenceDataObject SaveReferenceData(int groupId, ReferenceDataObject data, DataLoadSettings settings, bool unlockObject);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        DeleteOperationResult RemoveReferenceData(int groupId, int objectId);

        /// <summary>
        /// Batch counterpart of RemoveReferenceData, taking an array of object ids in one group and
        /// returning one DeleteOperationResult for the whole call.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        DeleteOperationResult RemoveReferenceRecords(int groupId, int[] objectIds);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void UnlockReferenceData(int groupId, int objectId);

        /// <summary>
        /// Takes an array of links and returns a list, so the server can send back link data for
        /// the saved links.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<LinkInfo> SaveComplexHierarchyLinks(int masterGroupId, LinkInfo[] links);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        CheckLinkResult CheckComplexHierarchyLink(int masterGroupId, int objectId, int parentId, int productStructureId);

        /// <summary>
        /// Can also fault with a plain string detail. classId and folderId are nullable ints, so
        /// callers may send null for either.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData)), FaultContract(typeof(string))]
        ParameterGroup SaveParameterGroup(ParameterGroup group, int? classId, int? folderId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void DeleteParameterGroup(int groupId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ParameterInfo SaveParameterInfo(ParameterInfo info);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void DeleteParameterInfo(int parameterId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveIndex(Index index);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteIndex(int groupId, int indexId);

        /// <summary>
        /// This and the packet operations that follow all take a PacketOperationInfo. Most of those
        /// that return data send back objects grouped per reference group as
        /// GroupObjects&lt;ReferenceDataObject&gt;.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<GroupObjects<ReferenceDataObject>> CheckOut(PacketOperationInfo info, bool delete);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<GroupObjects<ReferenceDataObject>> CheckOutVersion(PacketOperationInfo info, int version);

        /// <summary>
        /// The keepCheckedOut flag and the changelist comment travel together with the packet.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<GroupObjects<ReferenceDataObject>> CheckIn(PacketOperationInfo info, string comment, bool keepCheckedOut);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<GroupObjects<ReferenceDataObject>> UndoCheckOut(PacketOperationInfo info);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<GroupObjects<ReferenceDataObject>> RestoreRecycleBin(PacketOperationInfo info, bool skipLinks);

        /// <summary>
        /// WCF does not allow two operations with the same name in one contract. The comment-taking
        /// variant therefore gets its own name instead of overloading RestoreRecycleBin.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<GroupObjects<ReferenceDataObject>> RestoreRecycleBinWithComment(PacketOperationInfo info, bool skipLinks, string comment);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool EmptyRecycleBin(PacketOperationInfo info);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool PurgeObjectHistory(PacketOperationInfo info, bool withLabel);

        /// <summary>
        /// The three purge variants have distinct names for the same reason: each adds a different
        /// cut-off argument, a version number here and a DateTime below.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool PurgeObjectHistoryBelowVersion(PacketOperationInfo info, bool withLabel, int version);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool PurgeObjectHistoryBelowDateTime(PacketOperationInfo info, bool withLabel, DateTime editDateTime);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool HasDesktopObjects(int[] clientViewIDs);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool ObjectHasLink(int referenceID, int objectID, bool loadDeleted, List<int> relations);

        /// <summary>
        /// Same check as ObjectHasLink but with the relations given as Guids. It needs a separate
        /// name because contract operations cannot be overloaded.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool ObjectHasLinkGuid(int referenceID, int objectID, bool loadDeleted, List<Guid> relations);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<GroupObjects<ReferenceDataObject>> GetDesktopObjects(int[] clientViewIDs);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetDesktopObjectsCount(int[] clientViewIDs);

        /// <summary>
        /// Filters by nullable date bounds, a from and to number pair, a host name and a load type
        /// all at once. Null dates can be sent when no date bound is wanted.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<Changelist> GetChangelists(int userId, DateTime? fromDateTime, DateTime? toDateTime, int fromNumber, int toNumber, string hostName, ChangelistLoadType loadType);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ObjectChangelist> GetObjectChangelists(int groupId, int objectId, ChangelistLoadType loadType);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ChangelistObject> GetChangelistObjects(int changelistId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<GroupObjects<ReferenceDataObject>> AddLabel(PacketOperationInfo info, string label, string comment);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void SetDefaultFileServer(int fileServerId);

        /// <summary>
        /// Can fault with a string detail besides InternalErrorData.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData)), FaultContract(typeof(string))]
        void SetReferenceActivityStatus(int groupId, bool active);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        UniqueIndexCheckError CheckUnique(int groupId, ReferenceDataObject data);

        /// <summary>
        /// Export and Import each declare their own detail type, ExportFaultDetail and
        /// ImportFaultDetail, so a client must catch these separately from InternalErrorData.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData)), FaultContract(typeof(ExportFaultDetail))]
        void Export(ExportMessage message);

        [OperationContract, FaultContract(typeof(InternalErrorData)), FaultContract(typeof(ImportFaultDetail))]
        void Import(ImportMessage message);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<string> GetHosts();

        /// <summary>
        /// Takes a command id with a reference id, object id and link id, and answers with a plain
        /// bool.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool IsCommandAllowed(int commandId, int referenceId, int objectId, int linkId);

        // Access groups
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        AccessGroup FindAccessGroup(string accessGroup);

        /// <summary>
        /// Lookup by type, reference and object id, next to FindAccessGroup by name and
        /// GetAccessGroup by GuidKey.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<AccessGroup> GetAccessGroups(int typeId, int referenceId, int objectId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        AccessGroup GetAccessGroup(GuidKey key);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveAccessGroup(AccessGroup group);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteAccessGroup(int groupId);

        // Access

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        AccessRights GetAccess(int referenceId, int objectId, int stageId, AccessTypeID type, bool currentUser, bool getParentObjectId, AccessRightsLoadOptions options = AccessRightsLoadOptions.None);

        /// <summary>
        /// Takes access entries and access groups together and returns a list of GuidKeys.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<GuidKey> SetAccess(int referenceId, int objectId, int stageId, AccessObject[] access, AccessGroup[] groups);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void ClearAccess(int referenceId, int objectId);

        /// <summary>
        /// The three access-cache refresh calls take no data back: stages, all references, and a
        /// single reference by id.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void AccessCacheRefreshStages();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void AccessCacheRefreshReferences();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void AccessCacheRefreshReference(int referenceId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void Create_xReferences(int referenceId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void Remove_xReferences(int referenceId);

        /// <summary>
        /// Обьекты
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Dictionary<int, SimpleReference> LoadSimpleReferences(params int[] referenceIDs);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Dictionary<int, SimpleStage> LoadSimpleStages();

        /// <summary>
        /// The object ids follow two fixed int arguments, so a C# caller lists them after the
        /// client view and reference ids.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Dictionary<int, SimpleObject> LoadSimpleObjects(int clientViewID, int referenceID, params int[] objectIDs);

        /// <summary>
        /// Сертификаты
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<EncryptedParameterInfo> CertificateInUse(Guid certificateGuid);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void CloseCertificate(Guid certificateGuid);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void ApplyCertificates(CertificateSessionItemsCollection certificates);

        /// <summary>
        /// Takes key names and a password as strings and reports the outcome as a bool.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool OpenCloseSymmetricKey(string symmkeyName, string asymmkeyName, string asymmKeyPassword);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void AlterAsymmetricKey(string keyName, string oldPassword, string newPassword);

        /// <summary>
        /// Returns two strings as a Tuple. The RSA_2048 and AES_256 defaults are call-site values
        /// that only C# callers compiling against this interface receive.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Tuple<string, string> CreateKeysPair(Guid certificateGuid, string passwordHash, AsymmEncryptionMethod asymmMethod = AsymmEncryptionMethod.RSA_2048, SymmEncryptionMethod symmMethod = SymmEncryptionMethod.AES_256);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void DropKeysPair(Guid certificateGuid);

        /// <summary>
        /// Views
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Settings GetSettings(Settings settings, bool search);

        /// <summary>
        /// The filter takes a group id, three strings, an object id, a folder Guid and a user id in
        /// one call.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<Settings> GetViews(int groupId, string interfaceName, string application, string context, int objectId, Guid folderGuid, int userId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        string ApplyView(Settings settings, Guid viewId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        string GetViewData(Guid viewId);

        /// <summary>
        /// Settings are saved and deleted by plain Guid, unlike most other entities here, which
        /// return a GuidKey.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Guid SaveSettings(Settings settings, bool updateData);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteSettings(Guid id);

        /// <summary>
        /// Копирование
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        CopyObjectsResult CopyObjects(CopyObjectsParameters parameters);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ReferenceDataObject DuplicateFile(CopyObjectsParameters parameters);

        /// <summary>
        /// Подписки
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int Subscribe(NotificationType type, ObjectKeyCollection objects);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void Unsubscribe(int watcherId);

        /// <summary>
        /// Диалоги
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ParameterGroupDialogData GetDialogData(int groupId, DialogType type);

        /// <summary>
        /// Page data comes back as a raw byte array, separate from the structured dialog data
        /// above.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        byte[] GetDialogPageData(int pageId);

        /// <summary>
        /// Swaps two pages inside one dialog group, while SwapDialogGroups below swaps two groups.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void SwapDialogGroupPages(int dialogGroupId, int page1, int page2);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void SwapDialogGroups(int group1, int group2);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void AddDialogPageToGroup(int groupId, int pageId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void RemoveDialogPageFromGroup(int groupId, int pageId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveDialog(Dialog dialog);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteDialog(int id);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveDialogGroup(DialogGroup group);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteDialogGroup(int id);

        /// <summary>
        /// Unlike SaveDialog and SaveDialogGroup, saving a page also takes the id of the group it
        /// belongs to.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveDialogPage(DialogPage page, int groupId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteDialogPage(int id);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void SaveParameterListValues(int parameterId, ParameterListValueCollection values);

        /// <summary>
        /// Типы подписей.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<SignatureType> GetSignatureTypes();

        /// <summary>
        /// Signature types are read by GuidKey or by name, but deleted and checked for use by an
        /// int key.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        SignatureType GetSignatureType(GuidKey key);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        SignatureType FindSignatureType(string signatureType);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey AddSignatureType(SignatureType signType);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool EditSignatureType(SignatureType signType);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DelSignatureType(int key);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool IsSignatureTypeInUse(int key);

        /// <summary>
        /// Подписи.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Signature AddSignature(Signature sign);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Signature EditSignature(Signature sign);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DelSignature(Signature sign);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<Signature> GetSignatures(int referenceId, int objectId, int objectVersion);

        /// <summary>
        /// Works on one object version. setNotActual is a separate flag alongside clearing.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool ClearSignatures(int referenceId, int objectId, int objectVersion, bool setNotActual);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ReferenceDataObjectCollection Search(SearchInfo info);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ReferenceDataObject GetPrivateFolder(int referenceId, int userId, DataLoadSettings loadSettings);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<string> GetToleranceLetters(int group);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<int> GetToleranceDigits(int group);

        /// <summary>
        /// Takes a double dimension together with a letter and group, and returns the digits as a
        /// list of ints.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<int> GetToleranceDigitsInUse(double dimension, string letter, int group);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Tolerance GetTolerance(double dimension, string letter, int digit, int group);

        /// <summary>
        /// Event handlers and user events are saved with an int result and deleted by an int id.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int SaveEventHandler(ParameterGroupEventHandler handler);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteEventHandler(int id);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int SaveUserEvent(ParameterGroupEvent groupEvent);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteUserEvent(int id);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void ClearUserSettings(List<int> users, string application);

        /// <summary>
        /// Clears web settings for one group and user, with a configuration Guid.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void ClearReferenceUserWebSettings(int groupId, int userId, Guid configId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void ClearReferenceUsersSettings(int groupId, bool clearViews);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        SchemeData GetSchemes(List<int> ids);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<Stage> GetStages(int groupId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Stage GetStage(GuidKey key);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        Stage FindStage(string stage);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveScheme(Scheme scheme);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteScheme(int schemeId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveStage(Stage stage);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteStage(int stageId);

        /// <summary>
        /// Takes objects grouped per reference group as int ids and returns a list of ObjectKeys.
        /// The TransitionCheckType argument controls transition checks by name.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ObjectKey> SetObjectsStage(List<GroupObjects<int>> objects, int stageId, TransitionCheckType checkTransitions);

        /// <summary>
        /// Settings are addressed by class id, group id and a Guid.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ClassGroupSettings GetClassGroupSettings(int classId, int groupId, Guid settignsId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool SetClassGroupSettings(ClassGroupSettings settings);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool ClearErrorDesktopObjects(PacketOperationInfo info);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<GroupObjects<ReferenceDataObject>> GetErrorDesktopObjects();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<Catalog> GetReferenceCatalogs(int referenceId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<CatalogFolder> GetCatalogFolders(int catalogId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveCatalog(int referenceId, Catalog catalog);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteCatalog(int catalogId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveCatalogFolder(int catalogId, CatalogFolder folder);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteCatalogFolder(int folderId);

        /// <summary>
        /// Adds and removes objects in one call through two separate lists of ids.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void ChangeCatalogFolderObjects(int folderId, List<int> addObjects, List<int> deleteObjects);

        /// <summary>
        /// Sets a raw byte array as the context of the link identified by link, master and slave
        /// ids.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool SetLinkContext(int linkId, int masterId, int slaveId, byte[] context);

        /// <summary>
        /// The only argument is a folder-name string.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<FilterFolder> GetFilterFolders(string defaultPrivateFolderName);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveFilterFolder(FilterFolder folder);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteFilterFolder(int folderId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<Filter> GetReferenceFilters(int groupId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<Filter> GetSearchQueries(int filterfolderId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveFilter(Filter filter);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteFilter(int filterId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<WorkingPage> GetWorkingPages(List<PageType> pageTypes);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        WorkingPage GetWorkingPage(GuidKey pageKey);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        byte[] GetWorkingPageData(int pageId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveWorkingPage(WorkingPage page);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteWorkingPage(int id);

        /// <summary>
        /// Moves a page by an int order change rather than to an absolute position.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool MoveWorkingPage(int pageId, int orderChange);

        /// <summary>
        /// Export returns a byte array that ImportWorkingPages accepts. Client configurations and
        /// server event handlers use the same byte-array export and import pairs below.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        byte[] ExportWorkingPages(List<int> pageIds);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<WorkingPage> ImportWorkingPages(byte[] data);

        /// <summary>
        /// Can fault with UniqueIndexCheckError as a detail type, while CheckUnique above returns
        /// the same type as a normal result.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData)), FaultContract(typeof(UniqueIndexCheckError))]
        ObjectSaveResult SaveObjects(ObjectSaveInfo saveInfo);

        /// <summary>
        /// Returns an int after deleting a list of ObjectKeys.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int DeleteObjects(List<ObjectKey> objects);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void SetGlobalValues(int referenceId, int objectId, List<Parameter> values);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        byte[] GetIcon(IconType type, int objectId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<LegacySlaveFileInfo> GetLegacySlaveFileInfo(Guid masterFileGuid);

        /// <summary>
        /// Both folder operations carry a changelist comment, while MoveFileToFolder below takes
        /// none.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ReferenceDataObject RenameFileReferenceFolder(int folderId, string newName, string changelistComment);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ReferenceDataObject MoveFileReferenceFolder(int folderId, int newFolderId, string changelistComment);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ReferenceDataObject MoveFileToFolder(int fileId, int newFolderId);

        /// <summary>
        /// Adding takes a list of ObjectKeys and returns a list, while removing takes objects
        /// grouped per reference group as int ids.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ObjectKey> AddWorkflowObjects(int workflowId, List<ObjectKey> objects);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void RemoveWorkflowObjects(int workflowId, List<GroupObjects<int>> objects);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ObjectFlag> SetWorkflowWorkStage(int taskId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ApplySolutionResult ApplyWorkflowSolution(int taskId, Guid solutionGuid, string resolution);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool SetMainHierarchyLink(int referenceId, int hierarchyGroupId, int objectId, Guid mainLinkGuid);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ServerTask GetServerTask(GuidKey key);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ServerTask> GetServerTasks(ServerTaskLoadSettings settings);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        GuidKey SaveServerTask(ServerTask task);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteServerTask(int id);

        /// <summary>
        /// Batch delete of server tasks by an int array, answered with one bool.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteServerTasks(int[] ids);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ServerEventHandler> GetServerEventHandlers();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool SaveServerEventHandler(ServerEventHandler eventHandler);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteServerEventHandler(Guid eventHandler);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int ConvertInheritNomenclatureClasses(Guid nomenclatureClassGuid);

        /// <summary>
        /// Moves one object up or down. The batch form below moves a list to a given order. Both
        /// return int pairs.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<KeyValuePair<int, int>> MoveReferenceObject(int groupId, int objectId, bool up);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<KeyValuePair<int, int>> MoveReferenceObjects(int groupId, List<int> objectIds, int order);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ClientConfiguration> GetClientConfigurations();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ClientConfiguration> GetWebConfigurations();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ClientConfiguration GetDefaultConfiguration();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void SaveClientConfiguration(ClientConfiguration configuration);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteClientConfiguration(Guid configurationGuid);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        byte[] ExportClientConfigurations(List<Guid> guids);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ClientConfiguration> ImportClientConfigurations(byte[] data);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<AccessFilter> GetAccessFilters(int referenceId, bool currentUser);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void SaveAccessFilters(int referenceId, List<AccessFilter> filters);

        /// <summary>
        /// Renumbers from a first value with a step and length and returns int and string pairs.
        /// The step numbering call below takes the same arguments.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<KeyValuePair<int, string>> UpdateTechnologyOperationNumbers(int processId, int first, int step, int length);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<KeyValuePair<int, string>> UpdateTechnologyStepNumbers(int operationId, int first, int step, int length);

        /// <summary>
        /// Copies signatures from one object version to another within a reference, and can clear
        /// the destination's signatures first.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void CopyObjectSignatures(int referenceId, bool clearDestSignatures, int sourceObjectId, int sourceObjectVersion, int destObjectId, int destObjectVersion);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ApplicationDataObject> GetApplications();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void SaveApplication(ApplicationDataObject applicationDataObject);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void DeleteApplication(ApplicationDataObject applicationDataObject);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<Guid> GetExcludedLinks(int productStructureId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void CopyProductStructureChanges(int sourceId, int destinationId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void RestoreHierarchyLinkInPS(Guid linkId, int productStructureId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int[] GetEntrancesInStructures(int objectId);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void IncreaseSelectionObjectRank(int referenceId, int objectId, string context);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetSelectionObjectRank(int referenceId, int objectId, string context);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void ReplaceProductByStructure(int productStructure, Guid hierarchyLink, int replacement);

        /// <summary>
        /// One-way: the client returns as soon as the message is sent and gets no reply. One-way
        /// operations cannot declare fault contracts, so server-side errors are not reported back
        /// to the caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CancelReadObjects(Guid requestGuid);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        byte[] ExportServerEventHandlers(List<Guid> ids);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ServerEventHandler> ImportServerEventHandlers(byte[] data);

        /// <summary>
        /// Also one-way, so the caller does not wait, and any failure on the server stays
        /// unreported to the client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateFileDownloadHistory(int fileId);

        /// <summary>
        /// Follows the GetObjects pattern: a request Guid goes in and only an int comes back.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int GetFilesHistory(Guid requestGuid, FileHistoryLoadSettings loadSettings);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<CompatibilityWindow> GetWindowsInCompatibilityMode();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void SetWindowsInCompatibilityMode(List<Guid> ids);

        /// <summary>
        /// Answers with a plain bool. Like every two-way operation here, it can still fault with
        /// InternalErrorData.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool SupportCertificates();
    }
}
