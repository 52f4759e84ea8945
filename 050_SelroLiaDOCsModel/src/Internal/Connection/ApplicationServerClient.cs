/*
 * Forwards calls from client code to a remote application server over a WCF duplex channel, so
 * that callers can use the server contract as an ordinary object. The class inherits channel
 * creation and lifetime from DuplexClientBase and implements both IApplicationServer and
 * ILoggingData. Every member except ConnectBySid passes its arguments unchanged to the matching
 * operation on the inherited Channel and hands back the server's result as is. The only state is
 * what the base class holds: the channel, the binding, the endpoint and the callback context. The
 * wrapper adds no validation, caching, retry or exception handling, so anything the channel throws
 * reaches the caller directly.
 */
using System.Collections.Generic;
using System.ServiceModel;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Tolerances;
using SelroLia.DOCs.Model.ObjectData;
using SelroLia.DOCs.Common.CheckRules;
using SelroLia.DOCs.Data.Stages;
using System.ServiceModel.Channels;
using System;
using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.Data.Encryption;
using SelroLia.DOCs.Data.Logging;
using Index = SelroLia.DOCs.Data.Index;

namespace SelroLia.DOCs.Model.Internal.Connection
{
	/// <summary>
	/// Клиент для проксирования вызава методов сервера (обёртка)
	/// </summary>
	class ApplicationServerClient : DuplexClientBase<IApplicationServer>, IApplicationServer, ILoggingData
	{
		#region Конструкторы

		/// <summary>
		/// Hands all three arguments straight to DuplexClientBase and keeps nothing of its own. The
		/// InstanceContext wraps the object that receives callbacks from the server on this duplex
		/// connection. The binding and the endpoint address together decide the transport and the
		/// target. Without a callback context the duplex base cannot be built, so callers must
		/// supply one even if they expect no callbacks.
		/// </summary>
		public ApplicationServerClient(
			InstanceContext callbackInstance,
			Binding binding,
			EndpointAddress remoteAddress)
			: base(callbackInstance, binding, remoteAddress)
		{
		}

		#endregion Конструкторы

		#region IApplicationServer Members

		/// <summary>
		/// Returns the server's answer as is. If the server cannot be reached, the channel throws
		/// and nothing here catches it, so callers get an exception rather than false and must
		/// handle both outcomes.
		/// </summary>
		public bool IsAlive()
		{
			return Channel.IsAlive();
		}

		/// <summary>
		/// The attribute carries no message, so code compiled against this class gets a plain
		/// obsolete warning with no hint about what to use instead.
		/// </summary>
		[Obsolete]
		public void ConnectBySid(string host, int version)
		{
			// Throws for every combination of arguments and never touches the channel, so no
			// request is sent. Connect with a ConnectionParameters object is the working entry
			// point in this class.
			throw new NotSupportedException();
		}

		/// <summary>
		/// The parameters object goes over the wire untouched, and the ConnectionResult comes back
		/// exactly as the server built it; this wrapper does not inspect it.
		/// </summary>
		public ConnectionResult Connect(ConnectionParameters parameters)
		{
			return Channel.Connect(parameters);
		}

		public bool IsSameHost(string hostNameOrAddress)
		{
			return Channel.IsSameHost(hostNameOrAddress);
		}

		public List<ConnectionInfo> GetConnectedUsers()
		{
			return Channel.GetConnectedUsers();
		}

		public List<AvailableProductLicense> GetAvailableProductLicenses()
		{
			return Channel.GetAvailableProductLicenses();
		}

		public LicenseKeyInfo GetLicenseKeyInfo()
		{
			return Channel.GetLicenseKeyInfo();
		}

		/// <summary>
		/// Both the id and the options flag are passed through without checks, so an unknown id is
		/// handled entirely by the server's reply.
		/// </summary>
		public ClientView GetClientView(int id, bool options)
		{
			return Channel.GetClientView(id, options);
		}

		/// <summary>
		/// Both passwords and the optional expiration date go into the request exactly as given; a
		/// null expirationDate stays null. The wrapper hashes and changes nothing, so any
		/// protection of these strings comes from the binding set up in the constructor.
		/// </summary>
		public bool ChangePassword(int userId, string oldPassword, string newPassword, System.DateTime? expirationDate)
		{
			return Channel.ChangePassword(userId, oldPassword, newPassword, expirationDate);
		}

		public int GetUserBySid(string sid)
		{
			return Channel.GetUserBySid(sid);
		}

		/// <summary>
		/// The skip array is forwarded without a null or empty check, so how null, empty or
		/// repeated ids are treated is up to the server.
		/// </summary>
		public List<ClientView> GetClientViews(int[] skip)
		{
			return Channel.GetClientViews(skip);
		}

		/// <summary>
		/// The call is void, so the caller gets no confirmation value; an error on the server side
		/// can only show up as an exception from the channel.
		/// </summary>
		public void UpdateCurrentUserOptions(ClientView clientView)
		{
			Channel.UpdateCurrentUserOptions(clientView);
		}

		public List<ReferenceCatalogFolder> GetReferenceCatalog()
		{
			return Channel.GetReferenceCatalog();
		}

		public GuidKey SaveReferenceCatalogFolder(ReferenceCatalogFolder folder)
		{
			return Channel.SaveReferenceCatalogFolder(folder);
		}

		public bool DeleteReferenceCatalogFolder(GuidKey key)
		{
			return Channel.DeleteReferenceCatalogFolder(key);
		}

		/// <summary>
		/// Ids are forwarded without checks. This wrapper does not guard against moving a folder
		/// under itself or under its own descendants.
		/// </summary>
		public void MoveReferenceCatalogFolder(int folderId, int newParentFolderId)
		{
			Channel.MoveReferenceCatalogFolder(folderId, newParentFolderId);
		}

		public void MoveReferenceCatalogItem(int groupId, int folderId)
		{
			Channel.MoveReferenceCatalogItem(groupId, folderId);
		}

		public ReferenceClassesInfo GetReferenceClasses(int groupId)
		{
			return Channel.GetReferenceClasses(groupId);
		}

		/// <summary>
		/// The object and its change set travel as separate arguments, in this order, and the
		/// GuidKey the server returns is passed back untouched.
		/// </summary>
		public GuidKey SaveClassObject(ClassObject classObject, ClassObjectChanges changes)
		{
			return Channel.SaveClassObject(classObject, changes);
		}

		public bool DeleteClassObject(GuidKey key)
		{
			return Channel.DeleteClassObject(key);
		}

		public ParameterGroup GetParameterGroup(System.Guid guid, bool parameters)
		{
			return Channel.GetParameterGroup(guid, parameters);
		}

		public ParameterGroup GetParameterGroupByParameter(int parameterId, bool parameters)
		{
			return Channel.GetParameterGroupByParameter(parameterId, parameters);
		}

		public ParameterGroupCollection GetReferenceDescription(GuidKey rootGroupKey, bool parameters)
		{
			return Channel.GetReferenceDescription(rootGroupKey, parameters);
		}

		/// <summary>
		/// Returns a plain int from the server and takes a request Guid that the matching Count
		/// method below lacks. CancelReadObjects further down also takes a Guid named requestGuid.
		/// </summary>
		public int GetObjects(System.Guid requestGuid, int masterGroupId, ObjectLoadSettings settings)
		{
			return Channel.GetObjects(requestGuid, masterGroupId, settings);
		}

		/// <summary>
		/// Takes the same group id and settings as GetObjects, without the request Guid, so a
		/// caller can ask for a count with the same filter before or after a load.
		/// </summary>
		public int GetObjectsCount(int masterGroupId, ObjectLoadSettings settings)
		{
			return Channel.GetObjectsCount(masterGroupId, settings);
		}

		/// <summary>
		/// The list of object ids and the inheritance level are forwarded as given; a null list is
		/// sent as null, not turned into an empty one.
		/// </summary>
		public int GetSimpleHierarchyObjects(System.Guid requestGuid, int masterGroupId, ObjectLoadSettings settings, List<int> objectIds, int inheritanceLevel)
		{
			return Channel.GetSimpleHierarchyObjects(requestGuid, masterGroupId, settings, objectIds, inheritanceLevel);
		}

		public int GetSimpleHierarchyObjectsCount(int masterGroupId, ObjectLoadSettings settings, List<int> objectIds, int inheritanceLevel)
		{
			return Channel.GetSimpleHierarchyObjectsCount(masterGroupId, settings, objectIds, inheritanceLevel);
		}

		/// <summary>
		/// The hierarchy group id is the second int here, after the master group id; the order of
		/// the two ints must match the contract, because both are plain ints and a swap would still
		/// compile.
		/// </summary>
		public int GetComplexHierarchyObjects(System.Guid requestGuid, int masterGroupId, int hierarchyGoupId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel)
		{
			return Channel.GetComplexHierarchyObjects(requestGuid, masterGroupId, hierarchyGoupId, settings, parentRecordIds, inheritanceLevel);
		}

		public int GetComplexHierarchyObjectsCount(int masterGroupId, int hierarchyGoupId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel)
		{
			return Channel.GetComplexHierarchyObjectsCount(masterGroupId, hierarchyGoupId, settings, parentRecordIds, inheritanceLevel);
		}

		/// <summary>
		/// Unlike its neighbours, this load returns a LinkedObjectsLoadResult rather than an int,
		/// while still taking a request Guid. The master ids and the link path are separate lists
		/// forwarded in that order.
		/// </summary>
		public LinkedObjectsLoadResult GetLinkedObjects(System.Guid requestGuid, int masterGroupId, ObjectLoadSettings settings, List<int> masterIds, List<int> linkPath)
		{
			return Channel.GetLinkedObjects(requestGuid, masterGroupId, settings, masterIds, linkPath);
		}

		public int GetLinkedObjectsCount(int masterGroupId, ObjectLoadSettings settings, List<int> masterIds, List<int> linkPath)
		{
			return Channel.GetLinkedObjectsCount(masterGroupId, settings, masterIds, linkPath);
		}

		/// <summary>
		/// Takes five leading values before the settings: the request Guid, then four ints (group,
		/// link, slave group, slave object). Since the four ints share one type, a swapped pair
		/// would compile and reach the server unnoticed.
		/// </summary>
		public int GetAnyReferenceLinkMasterObjects(System.Guid requestGuid, int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings)
		{
			return Channel.GetAnyReferenceLinkMasterObjects(requestGuid, groupId, linkId, slaveGroupId, slaveId, settings);
		}

		public int GetAnyReferenceLinkMasterObjectsCount(int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings)
		{
			return Channel.GetAnyReferenceLinkMasterObjectsCount(groupId, linkId, slaveGroupId, slaveId, settings);
		}
		
		public ReferenceDataObjectCollection GetLinkReferenceData(int masterGroupId, int linkGroupId, DataLoadSettings settings, int masterRecordId)
		{
			return Channel.GetLinkReferenceData(masterGroupId, linkGroupId, settings, masterRecordId);
		}

		/// <summary>
		/// The lockObject flag is only forwarded. This wrapper keeps no record of what was locked,
		/// so nothing here releases a lock if the caller goes away.
		/// </summary>
		public ReferenceDataObject GetReferenceDataObject(int groupId, GuidKey objectKey, DataLoadSettings settings, bool lockObject)
		{
			return Channel.GetReferenceDataObject(groupId, objectKey, settings, lockObject);
		}

		public DynamicData GetObjectParameterValue(int groupId, int objectId, int parameterId)
		{
			return Channel.GetObjectParameterValue(groupId, objectId, parameterId);
		}

		/// <summary>
		/// The id array is forwarded as given and the dictionary comes back as the server sent it;
		/// which ids end up as keys is decided on the server.
		/// </summary>
		public Dictionary<int, DynamicData> GetObjectParameterValues(int groupId, int objectId, int[] parameterIds)
		{
			return Channel.GetObjectParameterValues(groupId, objectId, parameterIds);
		}

		public ReferenceDataObject CreateReferenceData(int groupId, ReferenceDataObject data, DataLoadSettings settings, bool lockObject)
		{
			return Channel.CreateReferenceData(groupId, data, settings, lockObject);
		}

		/// <summary>
		/// Counterpart of CreateReferenceData: the same argument order and the same return type,
		/// but the last flag is named unlockObject here, against lockObject there, so callers must
		/// not carry the value over by position.
		/// </summary>
		public ReferenceDataObject SaveReferenceData(int groupId, ReferenceDataObject data, DataLoadSettings settings, bool unlockObject)
		{
			return Channel.SaveReferenceData(groupId, data, settings, unlockObject);
		}

		public DeleteOperationResult RemoveReferenceData(int groupId, int objectId)
		{
			return Channel.RemoveReferenceData(groupId, objectId);
		}

		/// <summary>
		/// Batch form of RemoveReferenceData: it takes an array of object ids in place of a single
		/// id and returns the same DeleteOperationResult type.
		/// </summary>
		public DeleteOperationResult RemoveReferenceRecords(int groupId, int[] objectIds)
		{
			return Channel.RemoveReferenceRecords(groupId, objectIds);
		}

		/// <summary>
		/// Void call with no result. Like every other forwarder, a failure reaches the caller only
		/// as an exception from the channel.
		/// </summary>
		public void UnlockReferenceData(int groupId, int objectId)
		{
			Channel.UnlockReferenceData(groupId, objectId);
		}

		/// <summary>
		/// The links array is forwarded as given and a List of LinkInfo comes back, so the caller
		/// must use the returned list rather than the array it passed in.
		/// </summary>
		public List<LinkInfo> SaveComplexHierarchyLinks(int masterGroupId, LinkInfo[] links)
		{
			return Channel.SaveComplexHierarchyLinks(masterGroupId, links);
		}

		public CheckLinkResult CheckComplexHierarchyLink(int masterGroupId, int objectId, int parentId, int productStructureId)
		{
			return Channel.CheckComplexHierarchyLink(masterGroupId, objectId, parentId, productStructureId);
		}

		/// <summary>
		/// Both nullable ids are forwarded as they are, so a null classId or folderId reaches the
		/// server as null rather than as zero.
		/// </summary>
		public ParameterGroup SaveParameterGroup(ParameterGroup group, int? classId, int? folderId)
		{
			return Channel.SaveParameterGroup(group, classId, folderId);
		}

		public void DeleteParameterGroup(int groupId)
		{
			Channel.DeleteParameterGroup(groupId);
		}

		public ParameterInfo SaveParameterInfo(ParameterInfo info)
		{
			return Channel.SaveParameterInfo(info);
		}

		public void DeleteParameterInfo(int parameterId)
		{
			Channel.DeleteParameterInfo(parameterId);
		}

		/// <summary>
		/// Index here is the alias from the using block that points at the SelroLia data type, so
		/// it is not confused with another type of the same short name.
		/// </summary>
		public GuidKey SaveIndex(Index index)
		{
			return Channel.SaveIndex(index);
		}

		public bool DeleteIndex(int groupId, int indexId)
		{
			return Channel.DeleteIndex(groupId, indexId);
		}

		/// <summary>
		/// Each packet operation from here down takes a PacketOperationInfo and returns a list of
		/// GroupObjects of ReferenceDataObject. The wrapper neither inspects nor merges these
		/// lists.
		/// </summary>
		public List<GroupObjects<ReferenceDataObject>> CheckOut(PacketOperationInfo info, bool delete)
		{
			return Channel.CheckOut(info, delete);
		}

		public List<GroupObjects<ReferenceDataObject>> CheckOutVersion(PacketOperationInfo info, int version)
		{
			return Channel.CheckOutVersion(info, version);
		}

		/// <summary>
		/// The comment string and the keepCheckedOut flag are forwarded unchanged; an empty or null
		/// comment is sent as it is.
		/// </summary>
		public List<GroupObjects<ReferenceDataObject>> CheckIn(PacketOperationInfo info, string comment, bool keepCheckedOut)
		{
			return Channel.CheckIn(info, comment, keepCheckedOut);
		}

		public List<GroupObjects<ReferenceDataObject>> UndoCheckOut(PacketOperationInfo info)
		{
			return Channel.UndoCheckOut(info);
		}

		public List<GroupObjects<ReferenceDataObject>> RestoreRecycleBin(PacketOperationInfo info, bool skipLinks)
		{
			return Channel.RestoreRecycleBin(info, skipLinks);
		}

		/// <summary>
		/// Same as RestoreRecycleBin, with one extra comment string at the end.
		/// </summary>
		public List<GroupObjects<ReferenceDataObject>> RestoreRecycleBinWithComment(PacketOperationInfo info, bool skipLinks, string comment)
		{
			return Channel.RestoreRecycleBinWithComment(info, skipLinks, comment);
		}

		public bool EmptyRecycleBin(PacketOperationInfo info)
		{
			return Channel.EmptyRecycleBin(info);
		}

		public bool PurgeObjectHistory(PacketOperationInfo info, bool withLabel)
		{
			return Channel.PurgeObjectHistory(info, withLabel);
		}

		/// <summary>
		/// Like PurgeObjectHistory, with a version bound added as the last argument.
		/// </summary>
		public bool PurgeObjectHistoryBelowVersion(PacketOperationInfo info, bool withLabel, int version)
		{
			return Channel.PurgeObjectHistoryBelowVersion(info, withLabel, version);
		}

		/// <summary>
		/// Like PurgeObjectHistory, with a DateTime bound added as the last argument. The value is
		/// sent as given, with no change to its Kind.
		/// </summary>
		public bool PurgeObjectHistoryBelowDateTime(PacketOperationInfo info, bool withLabel, System.DateTime editDateTime)
		{
			return Channel.PurgeObjectHistoryBelowDateTime(info, withLabel, editDateTime);
		}

		public bool HasDesktopObjects(int[] clientViewIDs)
		{
			return Channel.HasDesktopObjects(clientViewIDs);
		}

		public bool ObjectHasLink(int referenceID, int objectID, bool loadDeleted, List<int> relations)
		{
			return Channel.ObjectHasLink(referenceID, objectID, loadDeleted, relations);
		}

		/// <summary>
		/// Same call shape as ObjectHasLink, except that the relation list holds Guids instead of
		/// ints, so each caller can use whichever kind of key it already has.
		/// </summary>
		public bool ObjectHasLinkGuid(int referenceID, int objectID, bool loadDeleted, List<Guid> relations)
		{
			return Channel.ObjectHasLinkGuid(referenceID, objectID, loadDeleted, relations);
		}

		public List<GroupObjects<ReferenceDataObject>> GetDesktopObjects(int[] clientViewIDs)
		{
			return Channel.GetDesktopObjects(clientViewIDs);
		}

		public int GetDesktopObjectsCount(int[] clientViewIDs)
		{
			return Channel.GetDesktopObjectsCount(clientViewIDs);
		}

		/// <summary>
		/// Both date bounds are nullable and go through as null when absent; the number range, host
		/// name and load type are forwarded in the order the contract defines.
		/// </summary>
		public List<Changelist> GetChangelists(int userId, DateTime? fromDateTime, DateTime? toDateTime, int fromNumber, int toNumber, string hostName, ChangelistLoadType loadType)
		{
			return Channel.GetChangelists(userId, fromDateTime, toDateTime, fromNumber, toNumber, hostName, loadType);
		}

		public List<ObjectChangelist> GetObjectChangelists(int groupId, int objectId, ChangelistLoadType loadType)
		{
			return Channel.GetObjectChangelists(groupId, objectId, loadType);
		}

		public List<ChangelistObject> GetChangelistObjects(int changelistId)
		{
			return Channel.GetChangelistObjects(changelistId);
		}

		public List<GroupObjects<ReferenceDataObject>> AddLabel(PacketOperationInfo info, string label, string comment)
		{
			return Channel.AddLabel(info, label, comment);
		}

		public void SetDefaultFileServer(int fileServerId)
		{
			Channel.SetDefaultFileServer(fileServerId);
		}

		public void SetReferenceActivityStatus(int groupId, bool active)
		{
			Channel.SetReferenceActivityStatus(groupId, active);
		}

		public UniqueIndexCheckError CheckUnique(int groupId, ReferenceDataObject data)
		{
			return Channel.CheckUnique(groupId, data);
		}

		/// <summary>
		/// Export and Import are void, so any result the server produces can only reach the client
		/// some other way, for example through the callback context given to the constructor, or as
		/// an exception.
		/// </summary>
		public void Export(ExportMessage message)
		{
			Channel.Export(message);
		}

		public void Import(ImportMessage message)
		{
			Channel.Import(message);
		}

		public List<string> GetHosts()
		{
			return Channel.GetHosts();
		}

		public bool IsCommandAllowed(int commandId, int referenceId, int objectId, int linkId)
		{
			return Channel.IsCommandAllowed(commandId, referenceId, objectId, linkId);
		}

		public AccessGroup FindAccessGroup(string accessGroup)
		{
			return Channel.FindAccessGroup(accessGroup);
		}

		public List<AccessGroup> GetAccessGroups(int typeId, int referenceId, int objectId)
		{
			return Channel.GetAccessGroups(typeId, referenceId, objectId);
		}

		public AccessGroup GetAccessGroup(GuidKey key)
		{
			return Channel.GetAccessGroup(key);
		}

		public GuidKey SaveAccessGroup(AccessGroup group)
		{
			return Channel.SaveAccessGroup(group);
		}

		public bool DeleteAccessGroup(int groupId)
		{
			return Channel.DeleteAccessGroup(groupId);
		}

		/// <summary>
		/// Repeats the default options value of None. In C# a default is taken from the static type
		/// the call is made through, so callers who hold this class and callers who hold the
		/// interface each get their own type's default.
		/// </summary>
		public AccessRights GetAccess(int referenceId, int objectId, int stageId, AccessTypeID type, bool currentUser, bool getParentObjectId,
			AccessRightsLoadOptions options = AccessRightsLoadOptions.None)
		{
			return Channel.GetAccess(referenceId, objectId, stageId, type, currentUser, getParentObjectId, options);
		}

		/// <summary>
		/// The access entries and the group array are forwarded together in one request, and a list
		/// of GuidKey comes back from the server.
		/// </summary>
		public List<GuidKey> SetAccess(int referenceId, int objectId, int stageId, AccessObject[] access, AccessGroup[] groups)
		{
			return Channel.SetAccess(referenceId, objectId, stageId, access, groups);
		}

		public void ClearAccess(int referenceId, int objectId)
		{
			Channel.ClearAccess(referenceId, objectId);
		}

		/// <summary>
		/// The three cache refresh calls are void and take at most a reference id, so a refresh
		/// request gives the caller nothing back to check.
		/// </summary>
		public void AccessCacheRefreshStages()
		{
			Channel.AccessCacheRefreshStages();
		}

		public void AccessCacheRefreshReferences()
		{
			Channel.AccessCacheRefreshReferences();
		}

		public void AccessCacheRefreshReference(int referenceId)
		{
			Channel.AccessCacheRefreshReference(referenceId);
		}

		public void Create_xReferences(int referenceId)
		{
			Channel.Create_xReferences(referenceId);
		}

		public void Remove_xReferences(int referenceId)
		{
			Channel.Remove_xReferences(referenceId);
		}

		/// <summary>
		/// Because the parameter is params, calling with no ids passes an empty array, and passing
		/// null explicitly sends null; the wrapper does not turn one into the other.
		/// </summary>
		public Dictionary<int, SimpleReference> LoadSimpleReferences(params int[] referenceIDs)
		{
			return Channel.LoadSimpleReferences(referenceIDs);
		}

		public Dictionary<int, SimpleStage> LoadSimpleStages()
		{
			return Channel.LoadSimpleStages();
		}

		/// <summary>
		/// The two fixed ints come first and the params object ids last, so a call such as
		/// LoadSimpleObjects(1, 2, 5, 7) asks for objects 5 and 7.
		/// </summary>
		public Dictionary<int, SimpleObject> LoadSimpleObjects(int clientViewID, int referenceID, params int[] objectIDs)
		{
			return Channel.LoadSimpleObjects(clientViewID, referenceID, objectIDs);
		}

		public List<EncryptedParameterInfo> CertificateInUse(System.Guid certificateGuid)
		{
			return Channel.CertificateInUse(certificateGuid);
		}
		
		public void CloseCertificate(System.Guid certificateGuid)
		{
			Channel.CloseCertificate(certificateGuid);
		}

		/// <summary>
		/// Forwards the certificate collection as one argument to the server.
		/// </summary>
		public void ApplyCertificates(CertificateSessionItemsCollection certificates)
		   {
			Channel.ApplyCertificates(certificates);
		}

		/// <summary>
		/// The key names and the password go into the request exactly as given; this wrapper does
		/// nothing to them.
		/// </summary>
		public bool OpenCloseSymmetricKey(string symmkeyName, string asymmkeyName, string asymmKeyPassword)
		{
			return Channel.OpenCloseSymmetricKey(symmkeyName, asymmkeyName, asymmKeyPassword);
		}

		public void AlterAsymmetricKey(string keyName, string oldPassword, string newPassword)
		{
			Channel.AlterAsymmetricKey(keyName, oldPassword, newPassword);
		}

		/// <summary>
		/// Repeats the defaults RSA2048 and AES256. As with GetAccess, defaults are bound at
		/// compile time from the static type, so a call through the interface can pick up different
		/// values. The returned tuple of two strings is passed back untouched.
		/// </summary>
		public System.Tuple<string, string> CreateKeysPair(System.Guid certificateGuid, string passwordHash, AsymmEncryptionMethod asymmMethod = AsymmEncryptionMethod.RSA2048, SymmEncryptionMethod symmMethod = SymmEncryptionMethod.AES256)
		{
			return Channel.CreateKeysPair(certificateGuid, passwordHash, asymmMethod, symmMethod);
		}

		public void DropKeysPair(System.Guid certificateGuid)
		{
			Channel.DropKeysPair(certificateGuid);
		}

		/// <summary>
		/// The settings object is sent and a Settings object comes back; the caller should use the
		/// returned instance, since the one passed in is not updated by this wrapper.
		/// </summary>
		public Settings GetSettings(Settings settings, bool search)
		{
			return Channel.GetSettings(settings, search);
		}

		/// <summary>
		/// Seven arguments are forwarded in order, among them three strings, a Guid and three ints,
		/// so argument order has to match the contract exactly.
		/// </summary>
		public List<Settings> GetViews(int groupId, string interfaceName, string application, string context, int objectId, System.Guid folderGuid, int userId)
		{
			return Channel.GetViews(groupId, interfaceName, application, context, objectId, folderGuid, userId);
		}

		public string ApplyView(Settings settings, System.Guid viewId)
		{
			return Channel.ApplyView(settings, viewId);
		}

		public string GetViewData(System.Guid viewId)
		{
			return Channel.GetViewData(viewId);
		}

		public System.Guid SaveSettings(Settings settings, bool updateData)
		{
			return Channel.SaveSettings(settings, updateData);
		}

		public bool DeleteSettings(System.Guid id)
		{
			return Channel.DeleteSettings(id);
		}

		public CopyObjectsResult CopyObjects(CopyObjectsParameters parameters)
		{
			return Channel.CopyObjects(parameters);
		}

		public ReferenceDataObject DuplicateFile(CopyObjectsParameters parameters)
		{
			return Channel.DuplicateFile(parameters);
		}

		/// <summary>
		/// Returns an int from the server. Unsubscribe below takes an int named watcherId, so a
		/// caller that wants to stop must keep this value; the wrapper keeps no list of
		/// subscriptions.
		/// </summary>
		public int Subscribe(NotificationType type, ObjectKeyCollection objects)
		{
			return Channel.Subscribe(type, objects);
		}

		public void Unsubscribe(int watcherId)
		{
			Channel.Unsubscribe(watcherId);
		}

		public ParameterGroupDialogData GetDialogData(int groupId, DialogType type)
		{
			return Channel.GetDialogData(groupId, type);
		}

		/// <summary>
		/// Returns the raw byte array from the server with no decoding here.
		/// </summary>
		public byte[] GetDialogPageData(int pageId)
		{
			return Channel.GetDialogPageData(pageId);
		}

		/// <summary>
		/// The two page numbers are forwarded as given; the wrapper does not check whether they are
		/// equal or belong to the given group.
		/// </summary>
		public void SwapDialogGroupPages(int dialogGroupId, int page1, int page2)
		{
			Channel.SwapDialogGroupPages(dialogGroupId, page1, page2);
		}

		public void SwapDialogGroups(int group1, int group2)
		{
			Channel.SwapDialogGroups(group1, group2);
		}

		public void AddDialogPageToGroup(int groupId, int pageId)
		{
			Channel.AddDialogPageToGroup(groupId, pageId);
		}

		public void RemoveDialogPageFromGroup(int groupId, int pageId)
		{
			Channel.RemoveDialogPageFromGroup(groupId, pageId);
		}

		public GuidKey SaveDialog(Dialog dialog)
		{
			return Channel.SaveDialog(dialog);
		}

		public bool DeleteDialog(int id)
		{
			return Channel.DeleteDialog(id);
		}

		public GuidKey SaveDialogGroup(DialogGroup group)
		{
			return Channel.SaveDialogGroup(group);
		}

		public bool DeleteDialogGroup(int id)
		{
			return Channel.DeleteDialogGroup(id);
		}

		/// <summary>
		/// The page and the group id are forwarded together, so a page is saved into a group in one
		/// request and a GuidKey comes back.
		/// </summary>
		public GuidKey SaveDialogPage(DialogPage page, int groupId)
		{
			return Channel.SaveDialogPage(page, groupId);
		}

		public bool DeleteDialogPage(int id)
		{
			return Channel.DeleteDialogPage(id);
		}

		public void SaveParameterListValues(int parameterId, ParameterListValueCollection values)
		{
			Channel.SaveParameterListValues(parameterId, values);
		}

		public List<SignatureType> GetSignatureTypes()
		{
			return Channel.GetSignatureTypes();
		}

		public SignatureType GetSignatureType(GuidKey key)
		{
			return Channel.GetSignatureType(key);
		}

		public SignatureType FindSignatureType(string signatureType)
		{
			return Channel.FindSignatureType(signatureType);
		}

		public GuidKey AddSignatureType(SignatureType signType)
		{
			return Channel.AddSignatureType(signType);
		}

		public bool EditSignatureType(SignatureType signType)
		{
			return Channel.EditSignatureType(signType);
		}

		public bool DelSignatureType(int key)
		{
			return Channel.DelSignatureType(key);
		}

		public bool IsSignatureTypeInUse(int key)
		{
			return Channel.IsSignatureTypeInUse(key);
		}

		public Signature AddSignature(Signature sign)
		{
			return Channel.AddSignature(sign);
		}

		public Signature EditSignature(Signature sign)
		{
			return Channel.EditSignature(sign);
		}

		public bool DelSignature(Signature sign)
		{
			return Channel.DelSignature(sign);
		}

		public List<Signature> GetSignatures(int referenceId, int objectId, int objectVersion)
		{
			return Channel.GetSignatures(referenceId, objectId, objectVersion);
		}

		/// <summary>
		/// The setNotActual flag is the last argument and is forwarded along with the object id and
		/// version.
		/// </summary>
		public bool ClearSignatures(int referenceId, int objectId, int objectVersion, bool setNotActual)
		{
			return Channel.ClearSignatures(referenceId, objectId, objectVersion, setNotActual);
		}

		/// <summary>
		/// The whole SearchInfo is sent in one request and the whole result collection comes back
		/// at once; the wrapper does no paging.
		/// </summary>
		public ReferenceDataObjectCollection Search(SearchInfo info)
		{
			return Channel.Search(info);
		}

		public ReferenceDataObject GetPrivateFolder(int referenceId, int userId, DataLoadSettings loadSettings)
		{
			return Channel.GetPrivateFolder(referenceId, userId, loadSettings);
		}

		public List<string> GetToleranceLetters(int group)
		{
			return Channel.GetToleranceLetters(group);
		}

		public List<int> GetToleranceDigits(int group)
		{
			return Channel.GetToleranceDigits(group);
		}

		/// <summary>
		/// The dimension is a double and goes over the wire as given; the wrapper does no rounding.
		/// </summary>
		public List<int> GetToleranceDigitsInUse(double dimension, string letter, int group)
		{
			return Channel.GetToleranceDigitsInUse(dimension, letter, group);
		}

		public Tolerance GetTolerance(double dimension, string letter, int digit, int group)
		{
			return Channel.GetTolerance(dimension, letter, digit, group);
		}

		public int SaveEventHandler(ParameterGroupEventHandler handler)
		{
			return Channel.SaveEventHandler(handler);
		}

		public bool DeleteEventHandler(int id)
		{
			return Channel.DeleteEventHandler(id);
		}

		public int SaveUserEvent(ParameterGroupEvent groupEvent)
		{
			return Channel.SaveUserEvent(groupEvent);
		}

		public bool DeleteUserEvent(int id)
		{
			return Channel.DeleteUserEvent(id);
		}

		public void ClearUserSettings(List<int> users, string application)
		{
			Channel.ClearUserSettings(users, application);
		}

		public void ClearReferenceUsersSettings(int referenceId, bool clearViews)
		{
			Channel.ClearReferenceUsersSettings(referenceId, clearViews);
		}

		/// <summary>
		/// The configuration id is a Guid; a Guid.Empty value is forwarded like any other.
		/// </summary>
		public void ClearReferenceUserWebSettings(int groupId, int userId, System.Guid configId)
		{
			Channel.ClearReferenceUserWebSettings(groupId, userId, configId);
		}

		public SchemeData GetSchemes(List<int> ids)
		{
			return Channel.GetSchemes(ids);
		}

		public List<Stage> GetStages(int groupId)
		{
			return Channel.GetStages(groupId);
		}

		public Stage GetStage(GuidKey key)
		{
			return Channel.GetStage(key);
		}

		public Stage FindStage(string stage)
		{
			return Channel.FindStage(stage);
		}

		public GuidKey SaveScheme(Scheme scheme)
		{
			return Channel.SaveScheme(scheme);
		}

		public bool DeleteScheme(int schemeId)
		{
			return Channel.DeleteScheme(schemeId);
		}

		public GuidKey SaveStage(Stage stage)
		{
			return Channel.SaveStage(stage);
		}

		public bool DeleteStage(int stageId)
		{
			return Channel.DeleteStage(stageId);
		}

		/// <summary>
		/// The transition check setting is forwarded as the last argument, and a list of ObjectKey
		/// comes back from the server.
		/// </summary>
		public List<ObjectKey> SetObjectsStage(List<GroupObjects<int>> objects, int stageId, TransitionCheckType checkTransitions)
		{
			return Channel.SetObjectsStage(objects, stageId, checkTransitions);
		}

		/// <summary>
		/// The settings Guid is the last argument; its parameter name is spelled as it stands in
		/// the contract.
		/// </summary>
		public ClassGroupSettings GetClassGroupSettings(int classId, int groupId, System.Guid settignsId)
		{
			return Channel.GetClassGroupSettings(classId, groupId, settignsId);
		}

		public bool SetClassGroupSettings(ClassGroupSettings settings)
		{
			return Channel.SetClassGroupSettings(settings);
		}

		public bool ClearErrorDesktopObjects(PacketOperationInfo info)
		{
			return Channel.ClearErrorDesktopObjects(info);
		}

		public List<GroupObjects<ReferenceDataObject>> GetErrorDesktopObjects()
		{
			return Channel.GetErrorDesktopObjects();
		}

		public List<Catalog> GetReferenceCatalogs(int referenceId)
		{
			return Channel.GetReferenceCatalogs(referenceId);
		}

		public List<CatalogFolder> GetCatalogFolders(int catalogId)
		{
			return Channel.GetCatalogFolders(catalogId);
		}

		public GuidKey SaveCatalog(int referenceId, Catalog catalog)
		{
			return Channel.SaveCatalog(referenceId, catalog);
		}

		public bool DeleteCatalog(int catalogId)
		{
			return Channel.DeleteCatalog(catalogId);
		}

		public GuidKey SaveCatalogFolder(int catalogId, CatalogFolder folder)
		{
			return Channel.SaveCatalogFolder(catalogId, folder);
		}

		public bool DeleteCatalogFolder(int folderId)
		{
			return Channel.DeleteCatalogFolder(folderId);
		}

		/// <summary>
		/// Both id lists are forwarded in one request, so additions and deletions for a folder
		/// reach the server together.
		/// </summary>
		public void ChangeCatalogFolderObjects(int folderId, List<int> addObjects, List<int> deleteObjects)
		{
			Channel.ChangeCatalogFolderObjects(folderId, addObjects, deleteObjects);
		}

		/// <summary>
		/// The context is an opaque byte array forwarded without any check on size or content.
		/// </summary>
		public bool SetLinkContext(int linkId, int masterId, int slaveId, byte[] context)
		{
			return Channel.SetLinkContext(linkId, masterId, slaveId, context);
		}

		public List<FilterFolder> GetFilterFolders(string defaultPrivateFolderName)
		{
			return Channel.GetFilterFolders(defaultPrivateFolderName);
		}

		public GuidKey SaveFilterFolder(FilterFolder folder)
		{
			return Channel.SaveFilterFolder(folder);
		}

		public bool DeleteFilterFolder(int folderId)
		{
			return Channel.DeleteFilterFolder(folderId);
		}

		public List<Filter> GetReferenceFilters(int groupId)
		{
			return Channel.GetReferenceFilters(groupId);
		}

		public List<Filter> GetSearchQueries(int filterfolderId)
		{
			return Channel.GetSearchQueries(filterfolderId);
		}

		public GuidKey SaveFilter(Filter filter)
		{
			return Channel.SaveFilter(filter);
		}

		public bool DeleteFilter(int filterId)
		{
			return Channel.DeleteFilter(filterId);
		}

		public List<WorkingPage> GetWorkingPages(List<PageType> pageTypes)
		{
			return Channel.GetWorkingPages(pageTypes);
		}

		public WorkingPage GetWorkingPage(GuidKey pageKey)
		{
			return Channel.GetWorkingPage(pageKey);
		}

		public byte[] GetWorkingPageData(int pageId)
		{
			return Channel.GetWorkingPageData(pageId);
		}

		public GuidKey SaveWorkingPage(WorkingPage page)
		{
			return Channel.SaveWorkingPage(page);
		}

		public bool DeleteWorkingPage(int id)
		{
			return Channel.DeleteWorkingPage(id);
		}

		/// <summary>
		/// The order change is a signed int forwarded as given; the wrapper applies no range
		/// limits.
		/// </summary>
		public bool MoveWorkingPage(int pageId, int orderChange)
		{
			return Channel.MoveWorkingPage(pageId, orderChange);
		}

		/// <summary>
		/// Export returns raw bytes, and ImportWorkingPages below takes raw bytes back; the wrapper
		/// does not read or change the data either way.
		/// </summary>
		public byte[] ExportWorkingPages(List<int> pageIds)
		{
			return Channel.ExportWorkingPages(pageIds);
		}

		public List<WorkingPage> ImportWorkingPages(byte[] data)
		{
			return Channel.ImportWorkingPages(data);
		}

		/// <summary>
		/// Passes the whole ObjectSaveInfo in one request and returns the server's ObjectSaveResult
		/// untouched.
		/// </summary>
		public ObjectSaveResult SaveObjects(ObjectSaveInfo saveInfo)
		{
			return Channel.SaveObjects(saveInfo);
		}

		/// <summary>
		/// The int result comes straight from the server; the wrapper adds no check of its own
		/// against the number of keys sent.
		/// </summary>
		public int DeleteObjects(List<ObjectKey> objects)
		{
			return Channel.DeleteObjects(objects);
		}

		public void SetGlobalValues(int referenceId, int objectId, List<Parameter> values)
		{
			Channel.SetGlobalValues(referenceId, objectId, values);
		}

		public byte[] GetIcon(IconType type, int objectId)
		{
			return Channel.GetIcon(type, objectId);
		}

		public List<LegacySlaveFileInfo> GetLegacySlaveFileInfo(System.Guid masterFileGuid)
		{
			return Channel.GetLegacySlaveFileInfo(masterFileGuid);
		}

		public ReferenceDataObject RenameFileReferenceFolder(int folderId, string newName, string changelistComment)
		{
			return Channel.RenameFileReferenceFolder(folderId, newName, changelistComment);
		}

		public ReferenceDataObject MoveFileReferenceFolder(int folderId, int newFolderId, string changelistComment)
		{
			return Channel.MoveFileReferenceFolder(folderId, newFolderId, changelistComment);
		}

		public ReferenceDataObject MoveFileToFolder(int fileId, int newFolderId)
		{
			return Channel.MoveFileToFolder(fileId, newFolderId);
		}

		public List<ObjectKey> AddWorkflowObjects(int workflowId, List<ObjectKey> objects)
		{
			return Channel.AddWorkflowObjects(workflowId, objects);
		}

		public void RemoveWorkflowObjects(int workflowId, List<GroupObjects<int>> objects)
		{
			Channel.RemoveWorkflowObjects(workflowId, objects);
		}

		public List<ObjectFlag> SetWorkflowWorkStage(int taskId)
		{
			return Channel.SetWorkflowWorkStage(taskId);
		}

		/// <summary>
		/// The resolution string and the solution Guid are forwarded as given, after the task id.
		/// </summary>
		public ApplySolutionResult ApplyWorkflowSolution(int taskId, Guid solutionGuid, string resolution)
		{
			return Channel.ApplyWorkflowSolution(taskId, solutionGuid, resolution);
		}

		public bool SetMainHierarchyLink(int referenceId, int hierarchyGroupId, int objectId, System.Guid mainLinkGuid)
		{
			return Channel.SetMainHierarchyLink(referenceId, hierarchyGroupId, objectId, mainLinkGuid);
		}

		public ServerTask GetServerTask(GuidKey key)
		{
			return Channel.GetServerTask(key);
		}

		public List<ServerTask> GetServerTasks(ServerTaskLoadSettings settings)
		{
			return Channel.GetServerTasks(settings);
		}

		public GuidKey SaveServerTask(ServerTask task)
		{
			return Channel.SaveServerTask(task);
		}

		public bool DeleteServerTask(int id)
		{
			return Channel.DeleteServerTask(id);
		}

		public bool DeleteServerTasks(int[] ids)
		{
			return Channel.DeleteServerTasks(ids);
		}

		public int ConvertInheritNomenclatureClasses(Guid nomenclatureClassGuid)
		{
			return Channel.ConvertInheritNomenclatureClasses(nomenclatureClassGuid);
		}

		/// <summary>
		/// The bool decides the direction of the move; the list of int pairs that comes back is the
		/// server's reply, unchanged.
		/// </summary>
		public List<KeyValuePair<int, int>> MoveReferenceObject(int groupId, int objectId, bool up)
		{
			return Channel.MoveReferenceObject(groupId, objectId, up);
		}

		/// <summary>
		/// Batch form of MoveReferenceObject: it takes a list of ids and an int order instead of a
		/// single id and a bool.
		/// </summary>
		public List<KeyValuePair<int, int>> MoveReferenceObjects(int groupId, List<int> objectIds, int order)
		{
			return Channel.MoveReferenceObjects(groupId, objectIds, order);
		}

		public List<ClientConfiguration> GetClientConfigurations()
		{
			return Channel.GetClientConfigurations();
		}

		public List<ClientConfiguration> GetWebConfigurations()
		{
			return Channel.GetWebConfigurations();
		}

		public ClientConfiguration GetDefaultConfiguration()
		{
			return Channel.GetDefaultConfiguration();
		}

		public void SaveClientConfiguration(ClientConfiguration configuration)
		{
			Channel.SaveClientConfiguration(configuration);
		}

		public bool DeleteClientConfiguration(Guid configurationGuid)
		{
			return Channel.DeleteClientConfiguration(configurationGuid);
		}

		/// <summary>
		/// Paired with ImportClientConfigurations, which takes the returned byte array back.
		/// </summary>
		public byte[] ExportClientConfigurations(List<Guid> guids)
		{
			return Channel.ExportClientConfigurations(guids);
		}

		public List<ClientConfiguration> ImportClientConfigurations(byte[] data)
		{
			return Channel.ImportClientConfigurations(data);
		}

		public List<AccessFilter> GetAccessFilters(int referenceId, bool currentUser)
		{
			return Channel.GetAccessFilters(referenceId, currentUser);
		}

		public void SaveAccessFilters(int referenceId, List<AccessFilter> filters)
		{
			Channel.SaveAccessFilters(referenceId, filters);
		}

		/// <summary>
		/// The first value, step and length are forwarded unchanged, as in the step-numbering call
		/// below.
		/// </summary>
		public List<KeyValuePair<int, string>> UpdateTechnologyOperationNumbers(int processId, int first, int step, int length)
		{
			return Channel.UpdateTechnologyOperationNumbers(processId, first, step, length);
		}

		public List<KeyValuePair<int, string>> UpdateTechnologyStepNumbers(int operationId, int first, int step, int length)
		{
			return Channel.UpdateTechnologyStepNumbers(operationId, first, step, length);
		}

		/// <summary>
		/// Six arguments, most of them ints of the same type, are forwarded in a fixed order:
		/// reference, clear flag, source id and version, then destination id and version. A swapped
		/// source and destination would still compile.
		/// </summary>
		public void CopyObjectSignatures(int referenceId, bool clearDestSignatures, int sourceObjectId, int sourceObjectVersion, int destObjectId, int destObjectVersion)
		{
			Channel.CopyObjectSignatures(referenceId, clearDestSignatures, sourceObjectId, sourceObjectVersion, destObjectId, destObjectVersion);
		}

		public List<ApplicationDataObject> GetApplications()
		{
			return Channel.GetApplications();
		}

		public void SaveApplication(ApplicationDataObject applicationDataObject)
		{
			Channel.SaveApplication(applicationDataObject);
		}

		public void DeleteApplication(ApplicationDataObject applicationDataObject)
		{
			Channel.DeleteApplication(applicationDataObject);
		}

		public List<Guid> GetExcludedLinks(int productStructureId)
		{
			return Channel.GetExcludedLinks(productStructureId);
		}

		public void CopyProductStructureChanges(int sourceId, int destinationId)
		{
			Channel.CopyProductStructureChanges(sourceId, destinationId);
		}

		public void RestoreHierarchyLinkInPS(System.Guid linkId, int productStructureId)
		{
			Channel.RestoreHierarchyLinkInPS(linkId, productStructureId);
		}

		public int[] GetEntrancesInStructures(int objectId)
		{
			return Channel.GetEntrancesInStructures(objectId);
		}

		public void IncreaseSelectionObjectRank(int referenceId, int objectId, string context)
		{
			Channel.IncreaseSelectionObjectRank(referenceId, objectId, context);
		}

		/// <summary>
		/// Counterpart of IncreaseSelectionObjectRank, with the same three arguments, returning the
		/// current int rank from the server.
		/// </summary>
		public int GetSelectionObjectRank(int referenceId, int objectId, string context)
		{
			return Channel.GetSelectionObjectRank(referenceId, objectId, context);
		}

		public List<ServerEventHandler> GetServerEventHandlers()
		{
			return Channel.GetServerEventHandlers();
		}

		public bool SaveServerEventHandler(ServerEventHandler eventHandler)
		{
			return Channel.SaveServerEventHandler(eventHandler);
		}

		public bool DeleteServerEventHandler(Guid eventHandler)
		{
			return Channel.DeleteServerEventHandler(eventHandler);
		}

		public void ReplaceProductByStructure(int productStructure, Guid hierarchyLink, int replacement)
		{
			Channel.ReplaceProductByStructure(productStructure, hierarchyLink, replacement);
		}

		/// <summary>
		/// Takes a request Guid, the same type used by the Guid-taking load methods above. The call
		/// is void, so the caller gets no sign of whether anything was running.
		/// </summary>
		public void CancelReadObjects(Guid requestGuid)
		{
			Channel.CancelReadObjects(requestGuid);
		}

		public byte[] ExportServerEventHandlers(List<Guid> ids)
		{
			return Channel.ExportServerEventHandlers(ids);
		}

		public List<ServerEventHandler> ImportServerEventHandlers(byte[] data)
		{
			return Channel.ImportServerEventHandlers(data);
		}

		public void UpdateFileDownloadHistory(int fileId)
		{
			Channel.UpdateFileDownloadHistory(fileId);
		}

		/// <summary>
		/// Like the object load methods, it takes a request Guid and returns an int from the
		/// server.
		/// </summary>
		public int GetFilesHistory(Guid requestGuid, FileHistoryLoadSettings loadSettings)
		{
			return Channel.GetFilesHistory(requestGuid, loadSettings);
		}

		public int GetObjectVersions(Guid requestGuid, int masterGroupId, int objectId, ObjectLoadSettings settings)
		{
			return Channel.GetObjectVersions(requestGuid, masterGroupId, objectId, settings);
		}

		public int GetObjectVersionsCount(int masterGroupId, int objectId, ObjectLoadSettings settings)
		{
			return Channel.GetObjectVersionsCount(masterGroupId, objectId, settings);
		}

		public List<CompatibilityWindow> GetWindowsInCompatibilityMode()
		{
			return Channel.GetWindowsInCompatibilityMode();
		}

		public void SetWindowsInCompatibilityMode(List<Guid> ids)
		{
			Channel.SetWindowsInCompatibilityMode(ids);
		}

		/// <summary>
		/// Returns the server's answer about certificate support, with no caching here, so each
		/// call makes a new round trip.
		/// </summary>
		public bool SupportCertificates()
		{
			return Channel.SupportCertificates();
		}

		public LoggedReference[] GetReferencesWithDataLogging()
		{
			// Channel is typed as IApplicationServer, so the logging operations are reached by
			// casting it to ILoggingData. The cast works only when the proxy object also
			// implements ILoggingData; otherwise it throws InvalidCastException at run time,
			// before any request is sent.
			return ((ILoggingData)Channel).GetReferencesWithDataLogging();
		}

		public LoggedEventBase[] GetDataChangeEvents(int referenceId, LoggedEventFilter filter)
		{
			return ((ILoggingData)Channel).GetDataChangeEvents(referenceId, filter);
		}

		public LoggedEventDetailsDataChange GetDataChangeEventDetail(int referenceId, long eventId)
		{
			return ((ILoggingData)Channel).GetDataChangeEventDetail(referenceId, eventId);
		}

		/// <summary>
		/// The event ids arrive as an ICollection of long and are forwarded as is.
		/// </summary>
		public LoggedEventDetailsDataChange[] GetDataChangeEventDetails(int referenceId, ICollection<long> events)
		{
			return ((ILoggingData)Channel).GetDataChangeEventDetails(referenceId, events);
		}

		/// <summary>
		/// The last logging member, forwarded through the same cast as the other logging calls.
		/// </summary>
		public LoggedEventFilterParameters GetLoggedEventFilterParameters(int referenceId)
		{
			return ((ILoggingData)Channel).GetLoggedEventFilterParameters(referenceId);
		}

		#endregion IApplicationServer Members
	}
}
