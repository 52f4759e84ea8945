/*
 * Exposes the application server's write, desktop and change-history operations as service
 * methods, each a thin wrapper that forwards its arguments to a database gateway. Every method
 * follows one pattern: open a DatabaseClientMethodSession with the client view id, the operation
 * name and, in most methods, the arguments; build a fresh gateway over session.Database; return
 * the gateway's result; and dispose the session when the using block exits. Exceptions that are
 * already FaultException are logged and rethrown unchanged. Any other exception is turned by
 * Fault.Build into a fault tagged with an operation-specific InernalError code. Three methods
 * (SetReferenceActivityStatus, SaveParameterGroup and DeleteParameterGroup) also call
 * EventServerConnection.RefreshReferenceCatalog with the group id and a ChangeType after their
 * database call.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Server.EventServer;
using SelroLia.DOCs.Server.Mail;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using System.ServiceModel;

namespace SelroLia.DOCs.Server
{
    internal partial class ApplicationServer : IApplicationServer, ILoggingData, IDisposable, IMailServer, IMailFileServer
    {
        /// <summary>
        /// Saves an edited reference record through ReferenceGateway.UpdateRecord and returns the
        /// same ReferenceDataObject instance it received, not a reloaded copy. unlockObject goes to
        /// the gateway, while settings is passed only to the session constructor.
        /// </summary>
        public ReferenceDataObject SaveReferenceData(int groupID, ReferenceDataObject data, DataLoadSettings settings, bool unlockObject)
        {
            // The try encloses the using block, so an exception thrown while the session is
            // disposed goes through the same two catch clauses as one thrown by the gateway.
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(SaveReferenceData),
                    groupID,
                    data,
                    settings,
                    unlockObject))
                {
                    // A new gateway scoped to groupID is created for this call only and discarded
                    // when the block ends. The null second argument is passed as it stands.
                    new ReferenceGateway(session.Database, groupID, SessionData).UpdateRecord(data, null, unlockObject);

                    // ClearParameters runs only after UpdateRecord has used the object. Moving it
                    // above that call would hand the gateway an object whose parameters were
                    // already cleared. The caller gets its own instance back with parameters
                    // cleared.
                    data.ClearParameters();

                    return data;
                }
            }
            catch (FaultException ex)
            {
                // This catches FaultException and its subclasses, including typed
                // FaultException<T>. They are logged and then rethrown with a bare throw, which
                // keeps the original fault and stack trace. This clause must stay before catch
                // (Exception), because the compiler rejects a specific catch placed after a
                // general one.
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is passed as e to Fault.Build along with this operation's
                // InernalError code, and the exception it builds is thrown in its place.
                throw Fault.Build(InernalError.SaveReferenceDataObject, e);
            }
        }

        /// <summary>
        /// Deletes one record of the group by id and returns the gateway's DeleteOperationResult as
        /// is. The false flag is forwarded unchanged to DeleteRecord.
        /// </summary>
        public DeleteOperationResult RemoveReferenceData(int groupId, int objectId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(RemoveReferenceData),
                    groupId,
                    objectId))
                {
                    return new ReferenceGateway(session.Database, groupId, SessionData).DeleteRecord(objectId, false);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DeleteReferenceDataObject, e);
            }
        }

        /// <summary>
        /// Batch form of RemoveReferenceData. The whole objectIds array goes to DeleteRecords in
        /// one call with the same false flag. Failures share the DeleteReferenceDataObject code
        /// with the single-record delete, so the code alone does not tell the two apart.
        /// </summary>
        public DeleteOperationResult RemoveReferenceRecords(int groupId, int[] objectIds)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(
                           this.SessionData.ClientViewId,
                           nameof(RemoveReferenceRecords),
                           groupId,
                           objectIds))
                {
                    return new ReferenceGateway(session.Database, groupId, this.SessionData).DeleteRecords(objectIds, false);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DeleteReferenceDataObject, e);
            }
        }

        /// <summary>
        /// Releases one record through ReferenceGateway.UnlockRecord. It returns nothing, so the
        /// caller learns of a failure only through a fault carrying the UnlockReferenceDataObject
        /// code.
        /// </summary>
        public void UnlockReferenceData(int groupId, int objectId)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(UnlockReferenceData),
                    groupId,
                    objectId))
                {
                    new ReferenceGateway(session.Database, groupId, SessionData).UnlockRecord(objectId);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.UnlockReferenceDataObject, e);
            }
        }

        /// <summary>
        /// Saving hierarchy links needs the master group's definition. The group is loaded first
        /// and then handed to the ComplexHierarchyReferenceGateway constructor, so the load must
        /// come before the gateway is built.
        /// </summary>
        public List<LinkInfo> SaveComplexHierarchyLinks(int masterGroupId, LinkInfo[] links)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(
                          this.SessionData.ClientViewId,
                           nameof(SaveComplexHierarchyLinks),
                           masterGroupId,
                           links))
                {
                    var parameterGroupsGateway = new ParameterGroupsGateway(session.Database, this.SessionData);
                    // This is the same GetParameterGroup call with withDelegates: true that
                    // CheckComplexHierarchyLink and SaveParameterGroup make, so all three work
                    // from a group loaded the same way.
                    var group = parameterGroupsGateway.GetParameterGroup(masterGroupId, withDelegates: true);
                    // The gateway's List<LinkInfo> is returned directly, with no further
                    // processing here.
                    return new ComplexHierarchyReferenceGateway(group, session.Database, this.SessionData).SaveLinks(links);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.SaveComplexHierarchyLinks, e);
            }
        }

        /// <summary>
        /// Checks one proposed link, given as object, parent and product structure, against the
        /// master group and returns the gateway's CheckLinkResult. No event-server call follows.
        /// </summary>
        public CheckLinkResult CheckComplexHierarchyLink(int masterGroupId, int objectId, int parentId, int productStructureId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(CheckComplexHierarchyLink),
                    masterGroupId, objectId, parentId, productStructureId))
                {
                    var parameterGroupsGateway = new ParameterGroupsGateway(session.Database, this.SessionData);
                    var group = parameterGroupsGateway.GetParameterGroup(masterGroupId, withDelegates: true);
                    return new ComplexHierarchyReferenceGateway(group, session.Database, this.SessionData).CheckLink(objectId, parentId, productStructureId);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.CheckComplexHierarchyLink, e);
            }
        }

        /// <summary>
        /// Changes the group's activity flag through ParameterGroupsGateway, then calls the event
        /// server with ChangeType.ActiveStatusChanged.
        /// </summary>
        public void SetReferenceActivityStatus(int groupId, bool active)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(SetReferenceActivityStatus),
                    groupId,
                    active))
                {
                    ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, this.SessionData);
                    parameterGroupsGateway.SetReferenceActivityStatus(groupId, active);

                    // The notification comes after the gateway call, so if
                    // SetReferenceActivityStatus throws, no event is sent. It runs inside the
                    // using block, before the session is disposed. A non-fault exception from
                    // RefreshReferenceCatalog is wrapped with the same
                    // SetParameterGroupActivityStatus code, so the fault does not show which step
                    // failed.
                    EventServerConnection.RefreshReferenceCatalog(groupId, ChangeType.ActiveStatusChanged);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.SetParameterGroupActivityStatus, e);
            }
        }

        /// <summary>
        /// Saves a parameter group, raises a Created event only for newly created Reference groups,
        /// and returns the group reloaded from the gateway.
        /// </summary>
        public ParameterGroup SaveParameterGroup(ParameterGroup group, int? classId, int? folderId)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(SaveParameterGroup),
                    group,
                    classId,
                    folderId))
                {
                    ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, SessionData);

                    bool isNew;
                    // The gateway returns the group id and sets isNew. A result of zero or less is
                    // treated below as no saved group.
                    int groupId = parameterGroupsGateway.SaveParameterGroup(group, classId, folderId, null, out isNew);

                    // The event is sent only when all three conditions hold. For example, saving a
                    // new Reference group that gets id 42 sends RefreshReferenceCatalog(42,
                    // Created). Updating an existing Reference group 42 (isNew false) sends
                    // nothing, and a non-Reference group never sends. GroupType is read from the
                    // group passed in, not from the reloaded one.
                    if (groupId > 0 && isNew && group.GroupType == ParameterGroupType.Reference)
                    {
                        EventServerConnection.RefreshReferenceCatalog(groupId, ChangeType.Created);
                    }

                    // For a positive id, the caller gets the group reloaded with delegates, not
                    // its own input object. For zero or a negative id, the method returns null
                    // without reloading.
                    return groupId > 0 ? parameterGroupsGateway.GetParameterGroup(groupId, withDelegates: true) : null;
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.SaveParameterGroup, e);
            }
        }

        /// <summary>
        /// Deletes a parameter group by id and raises a Deleted event when the group was a
        /// Reference group.
        /// </summary>
        public void DeleteParameterGroup(int groupId)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(DeleteParameterGroup),
                    groupId))
                {
                    ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, SessionData);

                    // The group is loaded before deletion because its GroupType is needed after
                    // DeleteParameterGroup runs. Reading it afterwards would mean loading a group
                    // that was just deleted. This load omits withDelegates.
                    var group = parameterGroupsGateway.GetParameterGroup(groupId);
                    parameterGroupsGateway.DeleteParameterGroup(group, false);

                    if (group.GroupType == ParameterGroupType.Reference)
                    {
                        // Only Reference groups produce a Deleted notification, and it is sent
                        // after the delete call returns.
                        EventServerConnection.RefreshReferenceCatalog(groupId, ChangeType.Deleted);
                    }
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DeleteParameterGroup, e);
            }
        }

        /// <summary>
        /// Saves a parameter definition. When the returned id is positive, the method reloads it
        /// through GetParameter. For example, a save returning 15 gives GetParameter(15), while a
        /// save returning 0 gives null.
        /// </summary>
        public ParameterInfo SaveParameterInfo(ParameterInfo info)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(SaveParameterInfo),
                    info))
                {
                    ParametersGateway parametersGateway = new ParametersGateway(session.Database, SessionData);

                    int parameterId = parametersGateway.SaveParameterInfo(info);

                    return parameterId > 0 ? parametersGateway.GetParameter(parameterId) : null;
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.SaveParameterInfo, e);
            }
        }

        /// <summary>
        /// Deletes a parameter by id. Unlike DeleteParameterGroup, no event-server call follows.
        /// </summary>
        public void DeleteParameterInfo(int parameterId)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(DeleteParameterInfo),
                    parameterId))
                {
                    ParametersGateway parametersGateway = new ParametersGateway(session.Database, SessionData);
                    parametersGateway.DeleteParameterInfo(parameterId);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DeleteParameterInfo, e);
            }
        }

        /// <summary>
        /// Returns the GuidKey from IndexesGateway.SaveIndex directly. Unlike SaveParameterInfo and
        /// SaveParameterGroup, there is no reload step.
        /// </summary>
        public GuidKey SaveIndex(Index index)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(SaveIndex),
                    index))
                {
                    IndexesGateway indexesGateway = new IndexesGateway(session.Database, SessionData);

                    return indexesGateway.SaveIndex(index);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.IndexSave, e);
            }
        }

        /// <summary>
        /// Deletes an index identified by both groupId and indexId and passes on the gateway's bool
        /// result. Failures use the IndexDelete code.
        /// </summary>
        public bool DeleteIndex(int groupId, int indexId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(
                           this.SessionData.ClientViewId,
                           nameof(DeleteIndex),
                           groupId,
                           indexId))
                {
                    return new IndexesGateway(session.Database, this.SessionData).DeleteIndex(groupId, indexId);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.IndexDelete, e);
            }
        }

        /// <summary>
        /// Checks out the objects described by info. The bool delete argument selects the bool
        /// overload of DesktopGateway.CheckOut, and the results come back as a list of
        /// GroupObjects&lt;ReferenceDataObject&gt;.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> CheckOut(PacketOperationInfo info, bool delete)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(CheckOut),
                    info,
                    delete))
                {
                    return new DesktopGateway(session.Database, SessionData).CheckOut(info, delete);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DesktopCheckOut, e);
            }
        }

        /// <summary>
        /// Same as CheckOut but passes an int version, which overload resolution routes to
        /// DesktopGateway.CheckOut(PacketOperationInfo, int). Both methods share the
        /// DesktopCheckOut error code.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> CheckOutVersion(PacketOperationInfo info, int version)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(CheckOutVersion),
                    info,
                    version))
                {
                    return new DesktopGateway(session.Database, SessionData).CheckOut(info, version);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DesktopCheckOut, e);
            }
        }

        /// <summary>
        /// Checks in the objects in info with a comment. keepCheckedOut is forwarded unchanged, and
        /// the gateway's grouped result list is returned.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> CheckIn(PacketOperationInfo info, string comment, bool keepCheckedOut)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(CheckIn),
                    info,
                    comment,
                    keepCheckedOut))
                {
                    return new DesktopGateway(session.Database, SessionData).CheckIn(info, comment, keepCheckedOut);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DesktopCheckIn, e);
            }
        }

        /// <summary>
        /// Reverts the checkout of the objects in info through DesktopGateway.UndoCheckOut.
        /// Failures use the DesktopUndoCheckOut code.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> UndoCheckOut(PacketOperationInfo info)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(UndoCheckOut),
                    info))
                {
                    return new DesktopGateway(session.Database, SessionData).UndoCheckOut(info);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DesktopUndoCheckOut, e);
            }
        }

        /// <summary>
        /// Restores the recycle-bin objects described by info, forwarding skipLinks as is.
        /// RestoreRecycleBinWithComment calls the three-argument overload of the same gateway
        /// method, and both share the RestoreDesktopRecycleBin code.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> RestoreRecycleBin(PacketOperationInfo info, bool skipLinks)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(RestoreRecycleBin),
                    info,
                    skipLinks))
                {
                    return new DesktopGateway(session.Database, SessionData).RestoreRecycleBin(info, skipLinks);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.RestoreDesktopRecycleBin, e);
            }
        }

        /// <summary>
        /// Variant of RestoreRecycleBin that also carries a comment. The session receives info,
        /// skipLinks and comment in that order.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> RestoreRecycleBinWithComment(PacketOperationInfo info, bool skipLinks, string comment)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(RestoreRecycleBinWithComment),
                    info, skipLinks, comment))
                {
                    return new DesktopGateway(session.Database, SessionData).RestoreRecycleBin(info, skipLinks, comment);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.RestoreDesktopRecycleBin, e);
            }
        }

        /// <summary>
        /// Empties the recycle bin for the objects in info and returns the gateway's bool result.
        /// </summary>
        public bool EmptyRecycleBin(PacketOperationInfo info)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(EmptyRecycleBin),
                    info))
                {
                    return new DesktopGateway(session.Database, SessionData).EmptyRecycleBin(info);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.EmptyDesktopRecycleBin, e);
            }
        }

        /// <summary>
        /// First of three purge methods. All three call DesktopGateway.PurgeObjectVersions and
        /// report failures as PurgingObjectsVawersHistory. This one passes no version or time
        /// limit.
        /// </summary>
        public bool PurgeObjectHistory(PacketOperationInfo info, bool withLabel)
        {
            try
            {
                // The session label is a string literal rather than nameof, and it differs from
                // the method name (Objects instead of Object). Renaming the method therefore
                // leaves the label unchanged.
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    "PurgeObjectsHistory",
                    info, withLabel))
                {
                    return new DesktopGateway(session.Database, SessionData).PurgeObjectVersions(info, withLabel);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.PurgingObjectsVawersHistory, e);
            }
        }

        /// <summary>
        /// Purges history below a version. The service signature is (info, withLabel, version), but
        /// the gateway call takes (info, version, withLabel), so keep that order when editing.
        /// </summary>
        public bool PurgeObjectHistoryBelowVersion(PacketOperationInfo info, bool withLabel, int version)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    "PurgeObjectsHistoryBelowVersion",
                    info, withLabel, version))
                {
                    return new DesktopGateway(session.Database, SessionData).PurgeObjectVersions(info, version, withLabel);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.PurgingObjectsVawersHistory, e);
            }
        }

        /// <summary>
        /// Purges history below a point in time. As in the version variant, editDateTime comes
        /// before withLabel in the gateway call, and its DateTime type selects that
        /// PurgeObjectVersions overload.
        /// </summary>
        public bool PurgeObjectHistoryBelowDateTime(PacketOperationInfo info, bool withLabel, DateTime editDateTime)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    "PurgeObjectsHistoryBelowDateTime",
                    info, withLabel, editDateTime))
                {
                    return new DesktopGateway(session.Database, SessionData).PurgeObjectVersions(info, editDateTime, withLabel);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.PurgingObjectsVawersHistory, e);
            }
        }

        /// <summary>
        /// Asks DesktopGateway whether desktop objects exist for the given client view ids. The
        /// session is created with only the method name, so clientViewIDs is not among its
        /// arguments. Failures use the GetRecycleBinObjects code, shared with GetDesktopObjects and
        /// GetDesktopObjectsCount.
        /// </summary>
        public bool HasDesktopObjects(int[] clientViewIDs)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(HasDesktopObjects)))
                {
                    return new DesktopGateway(session.Database, SessionData).HasDesktopObjects(clientViewIDs);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetRecycleBinObjects, e);
            }
        }

        /// <summary>
        /// referenceID becomes the ReferenceGateway's group id. The link check for objectID is then
        /// passed to ObjectHasLink with loadDeleted and the int relation ids. The session again
        /// receives only the method name.
        /// </summary>
        public bool ObjectHasLink(int referenceID, int objectID, bool loadDeleted, List<int> relations)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(ObjectHasLink)))
                {
                    return new ReferenceGateway(session.Database, referenceID, SessionData).ObjectHasLink(objectID, loadDeleted, relations);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.LinkValidation, e);
            }
        }

		/// <summary>
		/// Variant of ObjectHasLink that takes relations as Guid values and calls
		/// ObjectHasLinkGuid. Both methods report failures as LinkValidation.
		/// </summary>
		public bool ObjectHasLinkGuid(int referenceID, int objectID, bool loadDeleted, List<Guid> relations)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(
					SessionData.ClientViewId,
					nameof(ObjectHasLinkGuid)))
				{
					return new ReferenceGateway(session.Database, referenceID, SessionData).ObjectHasLinkGuid(objectID, loadDeleted, relations);
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw Fault.Build(InernalError.LinkValidation, e);
			}
		}

		/// <summary>
		/// Returns the desktop objects for the given client view ids as a grouped list. Only the
		/// method name reaches the session.
		/// </summary>
		public List<GroupObjects<ReferenceDataObject>> GetDesktopObjects(int[] clientViewIDs)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(GetDesktopObjects)))
                {
                    return new DesktopGateway(session.Database, SessionData).GetDesktopObjects(clientViewIDs);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetRecycleBinObjects, e);
            }
        }

        /// <summary>
        /// Counterpart of GetDesktopObjects that returns the gateway's int count for the same ids.
        /// Errors carry the same GetRecycleBinObjects code.
        /// </summary>
        public int GetDesktopObjectsCount(int[] clientViewIDs)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(GetDesktopObjectsCount)))
                {
                    return new DesktopGateway(session.Database, SessionData).GetDesktopObjectsCount(clientViewIDs);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetRecycleBinObjects, e);
            }
        }

        /// <summary>
        /// Loads changelists filtered by user, optional date range, number range and host name.
        /// Every filter, including null dates, goes to DesktopGateway.GetChangelists unchanged and
        /// in the same order, so any handling of null or empty filters happens in the gateway.
        /// </summary>
        public List<Changelist> GetChangelists(int userId, DateTime? fromDateTime, DateTime? toDateTime, int fromNumber, int toNumber, string hostName, ChangelistLoadType loadType)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(GetChangelists),
                    userId, fromDateTime, toDateTime, fromNumber, toNumber, hostName, loadType))
                {
                    return new DesktopGateway(session.Database, SessionData).GetChangelists(userId, fromDateTime, toDateTime, fromNumber, toNumber, hostName, loadType);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.ChangelistLoad, e);
            }
        }

        /// <summary>
        /// Loads the changelists of one object, identified by groupId and objectId, with the given
        /// loadType. Failures use the ObjectChangelistLoad code.
        /// </summary>
        public List<ObjectChangelist> GetObjectChangelists(int groupId, int objectId, ChangelistLoadType loadType)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(GetObjectChangelists),
                    groupId, objectId, loadType))
                {
                    return new DesktopGateway(session.Database, SessionData).GetObjectChangelists(groupId, objectId, loadType);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.ObjectChangelistLoad, e);
            }
        }

        /// <summary>
        /// Lists the objects recorded in one changelist, looked up by its id. Failures use the
        /// ChangelistObjectsLoad code.
        /// </summary>
        public List<ChangelistObject> GetChangelistObjects(int changelistId)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    this.SessionData.ClientViewId,
                    nameof(GetChangelistObjects),
                    changelistId))
                {
                    return new DesktopGateway(session.Database, this.SessionData).GetChangelistObjects(changelistId);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.ChangelistObjectsLoad, e);
            }
        }

        /// <summary>
        /// Adds a label with a comment to the objects in info and returns the gateway's grouped
        /// result list. Failures use the AddDesktopLabel code.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> AddLabel(PacketOperationInfo info, string label, string comment)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(AddLabel),
                    info, label, comment))
                {
                    return new DesktopGateway(session.Database, SessionData).AddLabel(info, label, comment);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.AddDesktopLabel, e);
            }
        }

        /// <summary>
        /// Forwards info to DesktopGateway.ClearErrorDesktopObjects and returns its bool result.
        /// Failures use the ClearErrorDesktopObjects code.
        /// </summary>
        public bool ClearErrorDesktopObjects(PacketOperationInfo info)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(ClearErrorDesktopObjects),
                    info))
                {
                    return new DesktopGateway(session.Database, SessionData).ClearErrorDesktopObjects(info);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.ClearErrorDesktopObjects, e);
            }
        }

        /// <summary>
        /// Takes no arguments, so the session gets only the client view id and the method name. The
        /// gateway's list is returned as is.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> GetErrorDesktopObjects()
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(
                    SessionData.ClientViewId,
                    nameof(GetErrorDesktopObjects)))
                {
                    return new DesktopGateway(session.Database, SessionData).GetErrorDesktopObjects();
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetErrorDesktopObjects, e);
            }
        }
    }
}
