/*
 * Serves remote calls for desktop objects and changelists, dialog layouts, certificates and
 * encryption keys, file references and the downloads log. Every handler first opens a
 * DatabaseClientMethodSession from the shared SessionData and the call context. It then builds a
 * gateway or helper over that session's database, hands the arguments through and wraps the result
 * in a ValueTask. The using declarations dispose the session as the handler returns, and most
 * handlers finish all their gateway work synchronously before that point. GetDesktopObjects alone
 * is asynchronous and streams its results, and the certificate handlers change SessionData itself
 * rather than going through a gateway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Encryption;
using SelroLia.DOCs.DatabaseObjects.Gateways.FileStorages;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Common.Encryption;

namespace SelroLia.DOCs.Server.Services
{
	internal sealed partial class AppServerImpl : AppServer
	{
		/// <summary>
		/// Streams desktop objects one reference group at a time. The gateway sorts the objects
		/// matching the client view ids into groups. Each group then gets its own DesktopReader,
		/// and that reader is passed to AppManager.Send with the response writer. Each send is
		/// awaited before the next reader is built, so groups reach the writer in the order the
		/// gateway returned them. For example, three groups produce three readers, each created,
		/// sent and disposed in turn.
		/// </summary>
		public override async ValueTask GetDesktopObjects(int[] clientViewIds, ResponseWriter<DynamicDataSet> response, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Both using declarations keep the method session and the DatabaseSession alive until
			// the method returns, which spans every awaited Send in the loop below.
			using var dbSession = new DatabaseSession(session.Database);

			var groups = new DesktopGateway(session.Database, SessionData).GetDesktopReferenceGroups(clientViewIds);

			// With no matching groups, the call completes without writing anything to the response
			// stream.
			if (groups.Count == 0)
				return;

			foreach (var group in groups)
			{
				// Each reader gets a fresh context from session.CreateContext. The using
				// declaration inside the loop disposes the reader at the end of its iteration,
				// before the next group starts.
				using var reader = new DesktopReader(group, clientViewIds, session.CreateContext(SessionData));
				// ConfigureAwait(false) lets the loop resume on any thread rather than the
				// captured context between group sends.
				await SelroLia.DOCs.Server.Services.App.AppManager.Send(reader, response).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Synchronous count counterpart of GetDesktopObjects over the same view ids. The gateway
		/// computes the count before the ValueTask is built, so the value exists before the session
		/// is disposed on return.
		/// </summary>
		public override ValueTask<int> GetDesktopObjectsCount(int[] clientViewIds, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<int>(new DesktopGateway(session.Database, SessionData).GetDesktopObjectsCount(clientViewIds));
		}

		/// <summary>
		/// Passes every filter unchanged to the gateway. The date bounds are nullable and the
		/// number range and host name go through as given; this method applies no checks or
		/// defaults of its own.
		/// </summary>
		public override ValueTask<List<Changelist>> GetChangelists(int userId, DateTime? fromDateTime, DateTime? toDateTime,
			int fromNumber, int toNumber, string hostName, ChangelistLoadType loadType, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<List<Changelist>>(new DesktopGateway(session.Database, SessionData).GetChangelists(userId, fromDateTime, toDateTime,
				fromNumber, toNumber, hostName, loadType));
		}

		/// <summary>
		/// Loads the changelists recorded for one object, identified by its group id and object id,
		/// at the detail level that loadType asks for.
		/// </summary>
		public override ValueTask<List<ObjectChangelist>> GetObjectChangelists(int groupId, int objectId, ChangelistLoadType loadType,
			ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<List<ObjectChangelist>>(new DesktopGateway(session.Database, SessionData).GetObjectChangelists(groupId, objectId, loadType));
		}

		public override ValueTask<List<ChangelistObject>> GetChangelistObjects(int changelistId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<List<ChangelistObject>>(new DesktopGateway(session.Database, SessionData).GetChangelistObjects(changelistId));
		}

		/// <summary>
		/// Each of the desktop operations below takes a PacketOperationInfo that describes the
		/// affected objects. The list-returning ones hand back the resulting objects grouped per
		/// group.
		/// </summary>
		public override ValueTask<List<GroupObjects<ReferenceDataObject>>> AddLabel(PacketOperationInfo info, string label, string comment, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<List<GroupObjects<ReferenceDataObject>>>(new DesktopGateway(session.Database, SessionData).AddLabel(info, label, comment));
		}

		public override ValueTask<List<GroupObjects<ReferenceDataObject>>> RestoreRecycleBin(PacketOperationInfo info, bool skipLinks, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<List<GroupObjects<ReferenceDataObject>>>(new DesktopGateway(session.Database, SessionData).RestoreRecycleBin(info, skipLinks));
		}

		/// <summary>
		/// The three purge endpoints call overloads of PurgeObjectVersions: this one with no limit,
		/// the next with a version, and the third with an edit date.
		/// </summary>
		public override ValueTask<bool> PurgeObjectHistory(PacketOperationInfo info, bool withLabel, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<bool>(new DesktopGateway(session.Database, SessionData).PurgeObjectVersions(info, withLabel));
		}

		public override ValueTask<bool> PurgeObjectHistoryBelowVersion(PacketOperationInfo info, bool withLabel, int version, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// The argument order differs from the endpoint signature: the gateway receives version
			// before withLabel.
			return new ValueTask<bool>(new DesktopGateway(session.Database, SessionData).PurgeObjectVersions(info, version, withLabel));
		}

		public override ValueTask<bool> PurgeObjectHistoryBelowDateTime(PacketOperationInfo info, bool withLabel, DateTime editDateTime, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// As with the version variant, editDateTime is passed ahead of withLabel.
			return new ValueTask<bool>(new DesktopGateway(session.Database, SessionData).PurgeObjectVersions(info, editDateTime, withLabel));
		}

		public override ValueTask<bool> ClearErrorDesktopObjects(PacketOperationInfo info, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<bool>(new DesktopGateway(session.Database, SessionData).ClearErrorDesktopObjects(info));
		}

		public override ValueTask<List<GroupObjects<ReferenceDataObject>>> GetErrorDesktopObjects(ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<List<GroupObjects<ReferenceDataObject>>>(new DesktopGateway(session.Database, SessionData).GetErrorDesktopObjects());
		}

		public override ValueTask<ParameterGroupDialogData> GetDialogData(int groupId, DialogType type, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Only groupId and type come from the caller. The two boolean arguments are fixed to
			// false here, so clients cannot set them through this endpoint.
			return new ValueTask<ParameterGroupDialogData>(new DialogsGateway(session.Database, SessionData).GetDialogData(groupId, false, type, false));
		}

		public override ValueTask<byte[]> GetDialogPageData(int pageId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Page content comes back as raw bytes here; GetDialogPageDataXml below returns the
			// same page as a string instead.
			return new ValueTask<byte[]>(new DialogsGateway(session.Database, SessionData).GetDialogPageData(pageId));
		}

		public override ValueTask<string> GetDialogPageDataXml(int pageId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<string>(new DialogsGateway(session.Database, SessionData).GetDialogPageDataXml(pageId));
		}

		public override ValueTask SwapDialogGroupPages(int dialogGroupId, int page1, int page2, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// The swap is done synchronously inside the session's lifetime, and an already
			// completed ValueTask is returned afterwards.
			new DialogsGateway(session.Database, SessionData).SwapDialogGroupPages(dialogGroupId, page1, page2);
			return new ValueTask();
		}

		public override ValueTask SwapDialogGroups(int group1, int group2, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			new DialogsGateway(session.Database, SessionData).SwapDialogGroups(group1, group2);
			return new ValueTask();
		}

		public override ValueTask AddDialogPageToGroup(int groupId, int pageId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// The gateway accepts a batch of page ids, so the single page is wrapped in a
			// one-element array.
			new DialogsGateway(session.Database, SessionData).AddPagesToGroup(groupId, new int[] { pageId });
			return new ValueTask();
		}

		public override ValueTask RemoveDialogPageFromGroup(int groupId, int pageId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			new DialogsGateway(session.Database, SessionData).RemovePageFromGroup(groupId, pageId);
			return new ValueTask();
		}

		public override ValueTask<GuidKey> SaveDialog(Dialog dialog, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Save calls return the GuidKey the gateway produces for the saved dialog, group or
			// page.
			return new ValueTask<GuidKey>(new DialogsGateway(session.Database, SessionData).SaveDialog(dialog));
		}

		public override ValueTask<bool> DeleteDialog(int id, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<bool>(new DialogsGateway(session.Database, SessionData).DeleteDialog(id));
		}

		public override ValueTask<GuidKey> SaveDialogGroup(DialogGroup group, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<GuidKey>(new DialogsGateway(session.Database, SessionData).SaveDialogGroup(group));
		}

		public override ValueTask<bool> DeleteDialogGroup(int id, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<bool>(new DialogsGateway(session.Database, SessionData).DeleteDialogGroup(id));
		}

		public override ValueTask<GuidKey> SaveDialogPage(DialogPage page, int groupId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Unlike the dialog and group saves, this call passes the target group id and a fixed
			// true flag that the client cannot change.
			return new ValueTask<GuidKey>(new DialogsGateway(session.Database, SessionData).SaveDialogPage(page, groupId, true));
		}

		public override ValueTask<bool> DeleteDialogPage(int id, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<bool>(new DialogsGateway(session.Database, SessionData).DeleteDialogPage(id));
		}

		public override ValueTask<System.IO.Stream> ExportDialogPages(Dictionary<int, List<int>> pages, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<System.IO.Stream>(new DialogsGateway(session.Database, SessionData).Export(pages));
		}

		public override ValueTask<bool> SetDialogPageNativeData(int pageId, string data, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Native page data is stored and read back as a string, separate from the byte and XML
			// forms returned by the methods above.
			return new ValueTask<bool>(new DialogsGateway(session.Database, SessionData).SetDialogPageNativeData(pageId, data));
		}

		public override ValueTask<string> GetDialogPageNativeData(int pageId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<string>(new DialogsGateway(session.Database, SessionData).GetDialogPageNativeData(pageId));
		}

		public override ValueTask<bool> DialogPageExists(Guid pageGuid, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// The raw Guid from the client is wrapped in a GuidKey, the key type the gateway
			// lookup expects.
			return new ValueTask<bool>(new DialogsGateway(session.Database, SessionData).DialogPageExists(new GuidKey(pageGuid)));
		}

		public override ValueTask<List<EncryptedParameterInfo>> CertificateInUse(Guid certificateGuid, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Only the database is passed to the static helper; SessionData is not involved in
			// this lookup.
			return new ValueTask<List<EncryptedParameterInfo>>(ParameterInfoTypeHelper.CertificateInUse(session.Database, certificateGuid));
		}

		public override ValueTask CloseCertificate(Guid certificateGuid, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// An unknown certificate guid returns a default, already completed ValueTask. The
			// session and the shared cache stay untouched, so closing the same certificate twice
			// is a no-op the second time.
			if (SessionData.GetCertificate(certificateGuid) == null)
			{
				return default;
			}

			SessionData.RemoveCertificate(certificateGuid);
			// The certificate is removed from the session first, and the shared common-certificate
			// cache is cleared afterwards.
			DatabaseGatewayCertificates.ClearCommonCertificates();

			return new ValueTask();
		}

		public override ValueTask ApplyCertificates(CertificateSessionItemsCollection certificates, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// There is no early exit here. The shared cache is cleared after every apply, even
			// when the collection adds nothing new.
			SessionData.ApplyCertificates(certificates);
			DatabaseGatewayCertificates.ClearCommonCertificates();

			return new ValueTask();
		}

		public override ValueTask<bool> OpenCloseSymmetricKey(string symmkeyName, string asymmkeyName, string asymmKeyPassword, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// The key names and the asymmetric key password go straight to the helper, which does
			// the work against this session's database and returns its boolean result.
			return new ValueTask<bool>(CryptoKeysHelper.OpenCloseSymmetricKey(session.Database, symmkeyName, asymmkeyName, asymmKeyPassword));
		}

		public override ValueTask AlterAsymmetricKey(string keyName, string oldPassword, string newPassword, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// The old and new passwords go to the helper, which alters the named asymmetric key in
			// this session's database.
			CryptoKeysHelper.AlterAsymmetricKey(session.Database, keyName, oldPassword, newPassword);
			return new ValueTask();
		}

		public override ValueTask<Tuple<string, string>> CreateKeysPair(Guid certificateGuid, string passwordHash,
			AsymmEncryptionMethod asymmMethod, SymmEncryptionMethod symmMethod, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// The certificate guid, password hash and both encryption methods go to
			// EncryptionKeys, whose pair of strings is returned unchanged to the client.
			return new ValueTask<Tuple<string, string>>(EncryptionKeys.CreateKeysPair(session.Database,
				certificateGuid, passwordHash, asymmMethod, symmMethod));
		}

		public override ValueTask DropKeysPair(Guid certificateGuid, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// Drops the key pair tied to the certificate guid in this session's database; nothing
			// is returned to the caller.
			EncryptionKeys.DropKeysPair(session.Database, certificateGuid);
			return new ValueTask();
		}

		public override ValueTask<bool> SupportCertificates(ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
				// Only a SqlServer database reports certificate support; any other
				// DatabaseServerType yields false.
				return new ValueTask<bool>(session.Database.DatabaseServer == DatabaseServerType.SqlServer);
		}

		public override ValueTask SetDefaultFileServer(int fileServerId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			new FileServersGateway(session.Database, SessionData).SetDefaultFileServer(fileServerId);
			return new ValueTask();
		}

		public override ValueTask<ReferenceDataObject> DuplicateFile(CopyObjectsParameters parameters, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// The file-reference handlers below each build a FileReferenceGateway over this
			// session and call one gateway method.
			var gateway = new FileReferenceGateway(session.Database, SessionData);
			return new ValueTask<ReferenceDataObject>(gateway.DuplicateFile(parameters));
		}

		public override ValueTask<ReferenceDataObject> RenameFileReferenceFolder(int folderId, string newName, string changelistComment, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			var gateway = new FileReferenceGateway(session.Database, SessionData);
			return new ValueTask<ReferenceDataObject>(gateway.RenameFolder(folderId, newName, changelistComment));
		}

		public override ValueTask<ReferenceDataObject> MoveFileReferenceFolder(int folderId, int newFolderId, string changelistComment, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			var gateway = new FileReferenceGateway(session.Database, SessionData);
			// Folder moves pass the changelist comment and a true final flag to MoveFolder.
			return new ValueTask<ReferenceDataObject>(gateway.MoveFolder(folderId, newFolderId, changelistComment, true));
		}

		public override ValueTask<ReferenceDataObject> MoveFileToFolder(int fileId, int newFolderId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			var gateway = new FileReferenceGateway(session.Database, SessionData);
			// Moving a file reuses MoveFolder with the file id in the folder-id position, an empty
			// comment and a false final flag, where folder moves pass true.
			return new ValueTask<ReferenceDataObject>(gateway.MoveFolder(fileId, newFolderId, string.Empty, false));
		}

		public override ValueTask UpdateFileDownloadHistory(int[] fileIds, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			var gateway = new FileReferenceGateway(session.Database, SessionData);
			// Records downloads for a batch of plain file ids; UpdateFileKeyDownloadHistory below
			// does the same for richer per-file key entries.
			gateway.UpdateFileDownloadHistory(fileIds);
			return new ValueTask();
		}

		public override ValueTask UpdateFileKeyDownloadHistory(FileKeyDownloadInfo[] fileKeys, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			var gateway = new FileReferenceGateway(session.Database, SessionData);
			gateway.UpdateFileKeyDownloadHistory(fileKeys);
			return new ValueTask();
		}

		/// <summary>
		/// Returns the list of file links (slaves) to the given master file.
		/// </summary>
		public override ValueTask<List<LegacySlaveFileInfo>> GetLegacySlaveFileInfo(Guid masterFileGuid, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<List<LegacySlaveFileInfo>>(new LegacyGateway(session.Database, SessionData).GetLegacySlaveFileInfo(masterFileGuid));
		}

		public override ValueTask<List<FileReferenceObjectVersion>> GetFileReferenceObjectStorageHistory(int objectId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Lists the storage versions kept for one file reference object, read through the
			// storage-history gateway.
			return new ValueTask<List<FileReferenceObjectVersion>>(new FileReferenceObjectStorageHistoryGateway(session.Database, SessionData).GetFileReferenceObjectStorageHistory(objectId));
		}

		public override ValueTask UpdateFileReferenceObjectVersionStorage(int objectId, int objectVersion, int storageId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Sets the storage id on one specific version of the object, identified by objectId
			// and objectVersion together.
			new FileReferenceObjectStorageHistoryGateway(session.Database, SessionData).UpdateFileReferenceObjectVersionStorage(objectId, objectVersion, storageId);
			return new ValueTask();
		}

		public override ValueTask<List<int>> GetCheckedOutFileReferenceObjectsWithChangedStorage(List<int> objectIds, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Returns the subset of the given object ids that are checked out and whose storage
			// has changed, as judged by the gateway.
			return new ValueTask<List<int>>(new FileReferenceObjectStorageHistoryGateway(session.Database, SessionData).FindCheckedOutObjectsWithChangedStorage(objectIds));
		}

		public override ValueTask<Data.Logging.DownloadsLog.DownloadsLogEventDetails> GetDownloadsEventDetail(long eventId, ServerCallContext context)
		{
			// The administrator check runs first, before any session or reader is opened.
			LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);

			using var session = new DatabaseClientMethodSession(SessionData, context);
			using var dbsession = new DatabaseSession(session.Database);
			using var reader = new FilesDownloadLogReader(session.Database, SessionData);
			// The single event id is wrapped in a collection, because the reader takes many ids.
			// SingleOrDefault yields the default when no detail is found and throws if more than
			// one comes back.
			return new ValueTask<Data.Logging.DownloadsLog.DownloadsLogEventDetails>(reader.GetDownloadsEventDetail([eventId]).SingleOrDefault());
		}
	}
}
