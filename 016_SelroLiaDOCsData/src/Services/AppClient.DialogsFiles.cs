/*
 * Gives AppClient a non-Async method for each dialog, dialog group and page, certificate and key,
 * file and folder, downloads log and filter operation listed here. Each method passes its matching
 * ...Async method and its own arguments, in declaration order, to TaskSyncCall.Execute, and
 * returns that call's result or nothing for void methods. The generic arguments list the parameter
 * types first and, when there is a result, its type last. This part of the class keeps no state,
 * and the optional context is forwarded unchanged, null included.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data.Logging.DownloadsLog;
using System.IO;

namespace SelroLia.DOCs.Data.Services
{
    public abstract partial class AppClient : ServiceClient
    {
        /// <summary>
        /// Each AttachedTo label in this file is the exact name of the method it marks.
        /// </summary>
        [AttachedTo("PurgeObjectHistoryBelowDateTime")]
        public virtual bool PurgeObjectHistoryBelowDateTime(PacketOperationInfo info, bool withLabel, DateTime editDateTime, ClientCallContext context = null)
        {
            // PacketOperationInfo, bool, DateTime and ClientCallContext are the four inputs in
            // call order, and the trailing bool is the result type; withLabel and editDateTime
            // pass through untouched, so no date comparison happens here.
            return TaskSyncCall.Execute<PacketOperationInfo, bool, DateTime, ClientCallContext, bool>(PurgeObjectHistoryBelowDateTimeAsync, info, withLabel, editDateTime, context);
        }
        [AttachedTo("ClearErrorDesktopObjects")]
        public virtual bool ClearErrorDesktopObjects(PacketOperationInfo info, ClientCallContext context = null)
        {
            // One real input plus context: two input types, then the bool result.
            return TaskSyncCall.Execute<PacketOperationInfo, ClientCallContext, bool>(ClearErrorDesktopObjectsAsync, info, context);
        }
        [AttachedTo("GetErrorDesktopObjects")]
        public virtual List<GroupObjects<ReferenceDataObject>> GetErrorDesktopObjects(ClientCallContext context = null)
        {
            // No input besides context, so the generic list is just ClientCallContext followed by
            // the result type.
            return TaskSyncCall.Execute<ClientCallContext, List<GroupObjects<ReferenceDataObject>>>(GetErrorDesktopObjectsAsync, context);
        }
        [AttachedTo("GetDialogData")]
        public virtual ParameterGroupDialogData GetDialogData(Int32 groupId, DialogType type, ClientCallContext context = null)
        {
            // groupId and type are forwarded as given; zero or negative ids are not rejected here
            // and reach GetDialogPageDataAsync's sibling unchanged.
            return TaskSyncCall.Execute<Int32, DialogType, ClientCallContext, ParameterGroupDialogData>(GetDialogDataAsync, groupId, type, context);
        }

        [AttachedTo("GetDialogPageData")]
        public virtual byte[] GetDialogPageData(Int32 pageId, ClientCallContext context = null)
        {
            // The byte array comes back exactly as GetDialogPageDataAsync returns it; a null
            // result reaches the caller as null.
            return TaskSyncCall.Execute<Int32, ClientCallContext, byte[]>(GetDialogPageDataAsync, pageId, context);
        }
        [AttachedTo("SwapDialogGroupPages")]
        public virtual void SwapDialogGroupPages(Int32 dialogGroupId, Int32 page1, Int32 page2, ClientCallContext context = null)
        {
            // Void wrapper, so the generic list ends with ClientCallContext and has no result
            // type; page1 and page2 keep their positions.
            TaskSyncCall.Execute<Int32, Int32, Int32, ClientCallContext>(SwapDialogGroupPagesAsync, dialogGroupId, page1, page2, context);
        }

        [AttachedTo("SwapDialogGroups")]
        public virtual void SwapDialogGroups(Int32 group1, Int32 group2, ClientCallContext context = null)
        {
            // Passing the same id as group1 and group2 is not checked here.
            TaskSyncCall.Execute<Int32, Int32, ClientCallContext>(SwapDialogGroupsAsync, group1, group2, context);
        }
        [AttachedTo("AddDialogPageToGroup")]
        public virtual void AddDialogPageToGroup(Int32 groupId, Int32 pageId, ClientCallContext context = null)
        {
            // groupId precedes pageId; both are Int32, so swapping them compiles and sends the
            // values in the wrong roles.
            TaskSyncCall.Execute<Int32, Int32, ClientCallContext>(AddDialogPageToGroupAsync, groupId, pageId, context);
        }

        [AttachedTo("RemoveDialogPageFromGroup")]
        public virtual void RemoveDialogPageFromGroup(Int32 groupId, Int32 pageId, ClientCallContext context = null)
        {
            // Uses the same groupId, pageId order as AddDialogPageToGroup.
            TaskSyncCall.Execute<Int32, Int32, ClientCallContext>(RemoveDialogPageFromGroupAsync, groupId, pageId, context);
        }

        [AttachedTo("SaveDialog")]
        public virtual GuidKey SaveDialog(Dialog dialog, ClientCallContext context = null)
        {
            // Returns the GuidKey produced by SaveDialogAsync; a null dialog is not checked before
            // the call.
            return TaskSyncCall.Execute<Dialog, ClientCallContext, GuidKey>(SaveDialogAsync, dialog, context);
        }
        [AttachedTo("DeleteDialog")]
        public virtual bool DeleteDialog(Int32 id, ClientCallContext context = null)
        {
            // The delete methods here take an Int32 id and return the bool from the async call
            // unchanged.
            return TaskSyncCall.Execute<Int32, ClientCallContext, bool>(DeleteDialogAsync, id, context);
        }

        [AttachedTo("SaveDialogGroup")]
        public virtual GuidKey SaveDialogGroup(DialogGroup group, ClientCallContext context = null)
        {
            // Same save shape as SaveDialog, with a DialogGroup in place of a Dialog.
            return TaskSyncCall.Execute<DialogGroup, ClientCallContext, GuidKey>(SaveDialogGroupAsync, group, context);
        }

        [AttachedTo("DeleteDialogGroup")]
        public virtual bool DeleteDialogGroup(Int32 id, ClientCallContext context = null)
        {
            return TaskSyncCall.Execute<Int32, ClientCallContext, bool>(DeleteDialogGroupAsync, id, context);
        }

        [AttachedTo("SaveDialogPage")]
        public virtual GuidKey SaveDialogPage(DialogPage page, Int32 groupId, ClientCallContext context = null)
        {
            // Here the page comes before groupId, the reverse of AddDialogPageToGroup where the
            // group id leads.
            return TaskSyncCall.Execute<DialogPage, Int32, ClientCallContext, GuidKey>(SaveDialogPageAsync, page, groupId, context);
        }

        [AttachedTo("DeleteDialogPage")]
        public virtual bool DeleteDialogPage(Int32 id, ClientCallContext context = null)
        {
            return TaskSyncCall.Execute<Int32, ClientCallContext, bool>(DeleteDialogPageAsync, id, context);
        }


        [AttachedTo("GetDialogPageDataXml")]
        public virtual String GetDialogPageDataXml(Int32 pageId, ClientCallContext context = null)
        {
            // Returns a String for a pageId, whereas GetDialogPageData returns bytes for the same
            // kind of id.
            return TaskSyncCall.Execute<Int32, ClientCallContext, String>(GetDialogPageDataXmlAsync, pageId, context);
        }

        [AttachedTo("ExportDialogPages")]
        public virtual Stream ExportDialogPages(Dictionary<Int32, List<Int32>> pagesId, ClientCallContext context = null)
        {
            // The dictionary is handed over without copying or validation, and the returned Stream
            // goes straight to the caller; nothing here reads or disposes it.
            return TaskSyncCall.Execute<Dictionary<Int32, List<Int32>>, ClientCallContext, Stream>(ExportDialogPagesAsync, pagesId, context);
        }

        [AttachedTo("SetDialogPageNativeData")]
        public virtual Boolean SetDialogPageNativeData(Int32 pageId, String data, ClientCallContext context = null)
        {
            // Pairs with GetDialogPageNativeData below on the same Int32 pageId with String data.
            return TaskSyncCall.Execute<Int32, String, ClientCallContext, Boolean>(SetDialogPageNativeDataAsync, pageId, data, context);
        }
        [AttachedTo("GetDialogPageNativeData")]
        public virtual String GetDialogPageNativeData(Int32 pageId, ClientCallContext context = null)
        {
            return TaskSyncCall.Execute<Int32, ClientCallContext, String>(GetDialogPageNativeDataAsync, pageId, context);
        }

        [AttachedTo("DialogPageExists")]
        public virtual Boolean DialogPageExists(Guid pageGuid, ClientCallContext context = null)
        {
            // Keyed by a Guid, unlike the other page methods, which take an Int32 page id.
            return TaskSyncCall.Execute<Guid, ClientCallContext, Boolean>(DialogPageExistsAsync, pageGuid, context);
        }

        [AttachedTo("CertificateInUse")]
        public virtual List<EncryptedParameterInfo> CertificateInUse(Guid certificateGuid, ClientCallContext context = null)
        {
            // The list from CertificateInUseAsync is passed on as received, whether empty or null.
            return TaskSyncCall.Execute<Guid, ClientCallContext, List<EncryptedParameterInfo>>(CertificateInUseAsync, certificateGuid, context);
        }

        [AttachedTo("CloseCertificate")]
        public virtual void CloseCertificate(Guid certificateGuid, ClientCallContext context = null)
        {
            // Void wrapper: Guid and ClientCallContext are the only generic arguments.
            TaskSyncCall.Execute<Guid, ClientCallContext>(CloseCertificateAsync, certificateGuid, context);
        }

        [AttachedTo("ApplyCertificates")]
        public virtual void ApplyCertificates(CertificateSessionItemsCollection certificates, ClientCallContext context = null)
        {
            // The whole collection goes over in one call rather than item by item.
            TaskSyncCall.Execute<CertificateSessionItemsCollection, ClientCallContext>(ApplyCertificatesAsync, certificates, context);
        }

        [AttachedTo("OpenCloseSymmetricKey")]
        public virtual bool OpenCloseSymmetricKey(string symmkeyName, string asymmkeyName, string asymmKeyPassword, ClientCallContext context = null)
        {
            // The three string arguments travel as symmkeyName, asymmkeyName, asymmKeyPassword;
            // all share one type, so the compiler will not catch a swapped pair.
            return TaskSyncCall.Execute<string, string, string, ClientCallContext, bool>(OpenCloseSymmetricKeyAsync, symmkeyName, asymmkeyName, asymmKeyPassword, context);
        }

        [AttachedTo("AlterAsymmetricKey")]
        public virtual void AlterAsymmetricKey(string keyName, string oldPassword, string newPassword, ClientCallContext context = null)
        {
            // oldPassword precedes newPassword, again both strings, so their order must be kept by
            // hand.
            TaskSyncCall.Execute<string, string, string, ClientCallContext>(AlterAsymmetricKeyAsync, keyName, oldPassword, newPassword, context);
        }

        [AttachedTo("CreateKeysPair")]
        public virtual Tuple<string, string> CreateKeysPair(Guid certificateGuid, string passwordHash, AsymmEncryptionMethod asymmMethod = AsymmEncryptionMethod.RSA_2048, SymmEncryptionMethod symmMethod = SymmEncryptionMethod.AES_256, ClientCallContext context = null)
        {
            // When callers omit the two method arguments, RSA_2048 and AES_256 are what get
            // forwarded; context sits after them, so a caller supplying a context while keeping
            // those defaults must name it.
            return TaskSyncCall.Execute<Guid, string, AsymmEncryptionMethod, SymmEncryptionMethod, ClientCallContext, Tuple<string, string>>(CreateKeysPairAsync, certificateGuid, passwordHash, asymmMethod, symmMethod, context);
        }

        [AttachedTo("DropKeysPair")]
        public virtual void DropKeysPair(Guid certificateGuid, ClientCallContext context = null)
        {
            // Takes the same certificateGuid as CreateKeysPair and returns nothing.
            TaskSyncCall.Execute<Guid, ClientCallContext>(DropKeysPairAsync, certificateGuid, context);
        }

        [AttachedTo("SupportCertificates")]
        public virtual bool SupportCertificates(ClientCallContext context = null)
        {
            // Only context is passed; the bool answer comes from SupportCertificatesAsync.
            return TaskSyncCall.Execute<ClientCallContext, bool>(SupportCertificatesAsync, context);
        }
        [AttachedTo("SetDefaultFileServer")]
        public virtual void SetDefaultFileServer(Int32 fileServerId, ClientCallContext context = null)
        {
            // fileServerId is forwarded without range checking.
            TaskSyncCall.Execute<Int32, ClientCallContext>(SetDefaultFileServerAsync, fileServerId, context);
        }


        [AttachedTo("DuplicateFile")]
        public virtual ReferenceDataObject DuplicateFile(CopyObjectsParameters parameters, ClientCallContext context = null)
        {
            // The whole CopyObjectsParameters object is forwarded, and the resulting
            // ReferenceDataObject is returned as is.
            return TaskSyncCall.Execute<CopyObjectsParameters, ClientCallContext, ReferenceDataObject>(DuplicateFileAsync, parameters, context);
        }
        [AttachedTo("RenameFileReferenceFolder")]
        public virtual ReferenceDataObject RenameFileReferenceFolder(Int32 folderId, String newName, String changelistComment, ClientCallContext context = null)
        {
            // folderId, newName and changelistComment go in that order; the two strings could be
            // swapped without a compile error.
            return TaskSyncCall.Execute<Int32, String, String, ClientCallContext, ReferenceDataObject>(RenameFileReferenceFolderAsync, folderId, newName, changelistComment, context);
        }
        [AttachedTo("MoveFileReferenceFolder")]
        public virtual ReferenceDataObject MoveFileReferenceFolder(Int32 folderId, Int32 newFolderId, String changelistComment, ClientCallContext context = null)
        {
            // folderId and newFolderId are both Int32, so their order matters and is not checked.
            return TaskSyncCall.Execute<Int32, Int32, String, ClientCallContext, ReferenceDataObject>(MoveFileReferenceFolderAsync, folderId, newFolderId, changelistComment, context);
        }
        [AttachedTo("MoveFileToFolder")]
        public virtual ReferenceDataObject MoveFileToFolder(Int32 fileId, Int32 newFolderId, ClientCallContext context = null)
        {
            // Unlike the two folder methods above, this one takes no changelist comment.
            return TaskSyncCall.Execute<Int32, Int32, ClientCallContext, ReferenceDataObject>(MoveFileToFolderAsync, fileId, newFolderId, context);
        }
        [AttachedTo("GetLegacySlaveFileInfo")]
        public virtual List<LegacySlaveFileInfo> GetLegacySlaveFileInfo(Guid masterFileGuid, ClientCallContext context = null)
        {
            // Keyed by a Guid, while the storage methods below take Int32 object ids.
            return TaskSyncCall.Execute<Guid, ClientCallContext, List<LegacySlaveFileInfo>>(GetLegacySlaveFileInfoAsync, masterFileGuid, context);
        }
        [AttachedTo("GetFileReferenceObjectStorageHistory")]
        public virtual List<FileReferenceObjectVersion> GetFileReferenceObjectStorageHistory(Int32 objectId, ClientCallContext context = null)
        {
            // Returns the list from the async call unchanged, with one entry per item it reports.
            return TaskSyncCall.Execute<Int32, ClientCallContext, List<FileReferenceObjectVersion>>(GetFileReferenceObjectStorageHistoryAsync, objectId, context);
        }
        [AttachedTo("UpdateFileReferenceObjectVersionStorage")]
        public virtual void UpdateFileReferenceObjectVersionStorage(Int32 objectId, Int32 objectVersion, Int32 storageId, ClientCallContext context = null)
        {
            // Three Int32 values in the order objectId, objectVersion, storageId; none is
            // validated here.
            TaskSyncCall.Execute<Int32, Int32, Int32, ClientCallContext>(UpdateFileReferenceObjectVersionStorageAsync, objectId, objectVersion, storageId, context);
        }
        [AttachedTo("GetCheckedOutFileReferenceObjectsWithChangedStorage")]
        public virtual List<Int32> GetCheckedOutFileReferenceObjectsWithChangedStorage(List<Int32> objectIds, ClientCallContext context = null)
        {
            // Input and result are both List<Int32>, and the input list is passed without copying.
            return TaskSyncCall.Execute<List<Int32>, ClientCallContext, List<Int32>>(GetCheckedOutFileReferenceObjectsWithChangedStorageAsync, objectIds, context);
        }
        [AttachedTo("GetDownloadsEventDetail")]
        public virtual DownloadsLogEventDetails GetDownloadsEventDetail(Int64 eventId, ClientCallContext context = null)
        {
            // The event id is Int64, not Int32 like the other ids in this file.
            return TaskSyncCall.Execute<Int64, ClientCallContext, DownloadsLogEventDetails>(GetDownloadsEventDetailAsync, eventId, context);
        }

        [AttachedTo("GetDownloadsEventDetails")]
        public virtual DownloadsLogEventDetails[] GetDownloadsEventDetails(Int64[] eventIds, ClientCallContext context = null)
        {
            // Batch form of GetDownloadsEventDetail; the Int64 array is forwarded as given,
            // including when empty or null.
            return TaskSyncCall.Execute<Int64[], ClientCallContext, DownloadsLogEventDetails[]>(GetDownloadsEventDetailsAsync, eventIds, context);
        }

        [AttachedTo("GetDownloadsEventFilterParameters")]
        public virtual DownloadsLogFilterParameters GetDownloadsEventFilterParameters(ClientCallContext context = null)
        {
            // Takes only context and returns the filter parameters object unchanged.
            return TaskSyncCall.Execute<ClientCallContext, DownloadsLogFilterParameters>(GetDownloadsEventFilterParametersAsync, context);
        }

        [AttachedTo("GetFilterFolders")]
        public virtual List<FilterFolder> GetFilterFolders(String defaultPrivateFolderName, ClientCallContext context = null)
        {
            // defaultPrivateFolderName is forwarded as given, null or empty included.
            return TaskSyncCall.Execute<String, ClientCallContext, List<FilterFolder>>(GetFilterFoldersAsync, defaultPrivateFolderName, context);
        }
        [AttachedTo("SaveFilterFolder")]
        public virtual GuidKey SaveFilterFolder(FilterFolder folder, ClientCallContext context = null)
        {
            // Save methods here all return the GuidKey from their async counterpart.
            return TaskSyncCall.Execute<FilterFolder, ClientCallContext, GuidKey>(SaveFilterFolderAsync, folder, context);
        }
        [AttachedTo("DeleteFilterFolder")]
        public virtual bool DeleteFilterFolder(Int32 folderId, ClientCallContext context = null)
        {
            // Returns the bool from DeleteFilterFolderAsync unchanged.
            return TaskSyncCall.Execute<Int32, ClientCallContext, bool>(DeleteFilterFolderAsync, folderId, context);
        }

        [AttachedTo("GetReferenceFilters")]
        public virtual List<Filter> GetReferenceFilters(Int32 groupId, ClientCallContext context = null)
        {
            // groupId is forwarded as given, and the filter list is returned unchanged.
            return TaskSyncCall.Execute<Int32, ClientCallContext, List<Filter>>(GetReferenceFiltersAsync, groupId, context);
        }
    }
}
