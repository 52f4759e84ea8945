/*
 * Gives AppClient a synchronous method for each remote operation it exposes: object deletion,
 * ordering and hierarchy links, workflows, client configurations, connection handling and
 * passwords. Every wrapper hands the matching Async method to TaskSyncCall.Execute, along with its
 * own arguments and an optional ClientCallContext that defaults to null, and returns whatever that
 * call yields when the method has a result. Each wrapper is virtual, so a subclass can replace a
 * single operation, and each carries an AttachedTo attribute whose string is the method's own
 * name. The class also owns two events, Notify and PerformDisconnect, which derived classes fire
 * through the protected Raise methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Data.Services
{
    public abstract partial class AppClient : ServiceClient
    {
        /// <summary>
        /// This method neither checks nor copies the list. It goes to TaskSyncCall.Execute exactly
        /// as given, null included, together with the DeleteObjectsAsync method group.
        /// </summary>
        [AttachedTo("DeleteObjects")]
        public virtual Dictionary<int, DeleteOperationResult> DeleteObjects(List<ObjectKey> objects, ClientCallContext context = null) => TaskSyncCall.Execute(DeleteObjectsAsync, objects, context);

        [AttachedTo("UnlockReferenceData")]
        public virtual void UnlockReferenceData(int groupId, int[] objectIds, ClientCallContext context = null) => TaskSyncCall.Execute(UnlockReferenceDataAsync, groupId, objectIds, context);

        /// <summary>
        /// The links array and the editableStructures list are passed as received. Whatever list
        /// comes back from TaskSyncCall.Execute is returned directly, with no merging against the
        /// input links.
        /// </summary>
        [AttachedTo("SaveComplexHierarchyLinks")]
        public virtual List<HierarchyLinkData> SaveComplexHierarchyLinks(int masterGroupId, HierarchyLinkData[] links, List<int> editableStructures, ClientCallContext context = null) => TaskSyncCall.Execute(SaveComplexHierarchyLinksAsync, masterGroupId, links, editableStructures, context);

        [AttachedTo("CheckLoopingComplexHierarchyLinks")]
        public virtual List<Guid> CheckLoopingComplexHierarchyLinks(int masterGroupId, List<CheckHierarchyLinkData> links, ClientCallContext context = null) => TaskSyncCall.Execute(CheckLoopingComplexHierarchyLinksAsync, masterGroupId, links, context);

        /// <summary>
        /// parents and children have the same type, IReadOnlyCollection&lt;int&gt;, so swapping
        /// them at a call site or in this forwarding still compiles. Their order must stay aligned
        /// with CheckComplexHierarchyLinksAsync by hand.
        /// </summary>
        [AttachedTo("CheckComplexHierarchyLinks")]
        public virtual IReadOnlyCollection<CheckLinkResultData> CheckComplexHierarchyLinks(int masterGroupId, IReadOnlyCollection<int> parents, IReadOnlyCollection<int> children, int structureTypeId, bool isPrototypes, ClientCallContext context = null) => TaskSyncCall.Execute(CheckComplexHierarchyLinksAsync, masterGroupId, parents, children, structureTypeId, isPrototypes, context);

        /// <summary>
        /// linkId, masterId and slaveId are three ints in a row. If two of them were swapped in the
        /// argument list to Execute, it would still compile and silently send the values into the
        /// wrong slots of SetLinkContextAsync.
        /// </summary>
        [AttachedTo("SetLinkContext")]
        public virtual bool SetLinkContext(int linkId, int masterId, int slaveId, byte[] contextData, ClientCallContext context = null) => TaskSyncCall.Execute(SetLinkContextAsync, linkId, masterId, slaveId, contextData, context);

        [AttachedTo("SetGlobalValues")]
        public virtual void SetGlobalValues(int referenceId, int objectId, List<Parameter> values, ClientCallContext context = null) => TaskSyncCall.Execute(SetGlobalValuesAsync, referenceId, objectId, values, context);

        [AttachedTo("SetMainHierarchyLink")]
        public virtual bool SetMainHierarchyLink(int referenceId, int hierarchyGroupId, int objectId, Guid mainLinkGuid, ClientCallContext context = null) => TaskSyncCall.Execute(SetMainHierarchyLinkAsync, referenceId, hierarchyGroupId, objectId, mainLinkGuid, context);

        /// <summary>
        /// MoveReferenceObject, SwapObjectOrders and MoveReferenceObjects all report their outcome
        /// as List&lt;NewObjectOrder&gt;. A caller can therefore handle the result of any of the
        /// three reordering calls with one code path.
        /// </summary>
        [AttachedTo("MoveReferenceObject")]
        public virtual List<NewObjectOrder> MoveReferenceObject(int groupId, int objectId, bool up, ClientCallContext context = null) => TaskSyncCall.Execute(MoveReferenceObjectAsync, groupId, objectId, up, context);

        [AttachedTo("SwapObjectOrders")]
        public virtual List<NewObjectOrder> SwapObjectOrders(int groupId, int firstObjectId, int secondObjectId, ClientCallContext context = null) => TaskSyncCall.Execute(SwapObjectOrdersAsync, groupId, firstObjectId, secondObjectId, context);

        [AttachedTo("MoveReferenceObjects")]
        public virtual List<NewObjectOrder> MoveReferenceObjects(int groupId, List<int> objectIds, int order, ClientCallContext context = null) => TaskSyncCall.Execute(MoveReferenceObjectsAsync, groupId, objectIds, order, context);

        [AttachedTo("CopyProductStructureChanges")]
        public virtual void CopyProductStructureChanges(int sourceId, int destinationId, ClientCallContext context = null) => TaskSyncCall.Execute(CopyProductStructureChangesAsync, sourceId, destinationId, context);

        [AttachedTo("RestoreHierarchyLinkInPS")]
        public virtual void RestoreHierarchyLinkInPS(Guid linkId, int productStructureId, ClientCallContext context = null) => TaskSyncCall.Execute(RestoreHierarchyLinkInPSAsync, linkId, productStructureId, context);

        [AttachedTo("IncreaseSelectionObjectRank")]
        public virtual void IncreaseSelectionObjectRank(int referenceId, int objectId, string contextName, ClientCallContext context = null) => TaskSyncCall.Execute(IncreaseSelectionObjectRankAsync, referenceId, objectId, contextName, context);

        [AttachedTo("ReplaceProductByStructure")]
        public virtual void ReplaceProductByStructure(int productStructure, Guid hierarchyLink, int replacement, ClientCallContext context = null) => TaskSyncCall.Execute(ReplaceProductByStructureAsync, productStructure, hierarchyLink, replacement, context);

        [AttachedTo("SetObjectsOwner")]
        public virtual void SetObjectsOwner(int[] objects, int reference, int user, ClientCallContext context = null) => TaskSyncCall.Execute(SetObjectsOwnerAsync, objects, reference, user, context);

        /// <summary>
        /// The numbering arguments first, step and length are plain ints forwarded in this order.
        /// For example, first = 10, step = 5, length = 3 must reach the async method in that same
        /// sequence.
        /// </summary>
        [AttachedTo("UpdateTechnologyOperationNumbers")]
        public virtual List<KeyValuePair<int, string>> UpdateTechnologyOperationNumbers(List<int> processIds, int first, int step, int length, ClientCallContext context = null) => TaskSyncCall.Execute(UpdateTechnologyOperationNumbersAsync, processIds, first, step, length, context);

        /// <summary>
        /// Takes the same first, step, length trio as UpdateTechnologyOperationNumbers, in the same
        /// order. Only the list of ids passed ahead of them differs.
        /// </summary>
        [AttachedTo("UpdateTechnologyStepNumbers")]
        public virtual List<KeyValuePair<int, string>> UpdateTechnologyStepNumbers(List<int> operationIds, int first, int step, int length, ClientCallContext context = null) => TaskSyncCall.Execute(UpdateTechnologyStepNumbersAsync, operationIds, first, step, length, context);

        [AttachedTo("CopyObjects")]
        public virtual CopyObjectsResult CopyObjects(CopyObjectsParameters parameters, ClientCallContext context = null) => TaskSyncCall.Execute(CopyObjectsAsync, parameters, context);

        [AttachedTo("AddWorkflowObjects")]
        public virtual List<ObjectKey> AddWorkflowObjects(int workflowId, List<ObjectKey> objects, ClientCallContext context = null) => TaskSyncCall.Execute(AddWorkflowObjectsAsync, workflowId, objects, context);

        [AttachedTo("RemoveWorkflowObjects")]
        public virtual void RemoveWorkflowObjects(int workflowId, List<GroupObjects<int>> objects, ClientCallContext context = null) => TaskSyncCall.Execute(RemoveWorkflowObjectsAsync, workflowId, objects, context);

        [AttachedTo("SetWorkflowWorkStage")]
        public virtual List<ObjectFlag> SetWorkflowWorkStage(int taskId, ClientCallContext context = null) => TaskSyncCall.Execute(SetWorkflowWorkStageAsync, taskId, context);

        [AttachedTo("ApplyWorkflowSolution")]
        public virtual ApplySolutionResult ApplyWorkflowSolution(int taskId, Guid solutionGuid, string resolution, ClientCallContext context = null) => TaskSyncCall.Execute(ApplyWorkflowSolutionAsync, taskId, solutionGuid, resolution, context);

        [AttachedTo("ImportFromParentStructure")]
        public virtual void ImportFromParentStructure(int hierarchyGroupId, IReadOnlyCollection<int> objectsIds, int sourceStructureId, int parentStructureId, int designContextId, ClientCallContext context = null) => TaskSyncCall.Execute(ImportFromParentStructureAsync, hierarchyGroupId, objectsIds, sourceStructureId, parentStructureId, designContextId, context);

        [AttachedTo("ReplaceRepresentation")]
        public virtual int ReplaceRepresentation(int instanceGroupId, int instanceId, int sourceObjectRepresentationId, ClientCallContext context = null) => TaskSyncCall.Execute(ReplaceRepresentationAsync, instanceGroupId, instanceId, sourceObjectRepresentationId, context);

        [AttachedTo("GetCharacteristicUsages")]
        public virtual List<CharacteristicUsageData> GetCharacteristicUsages(int characteristicId, ClientCallContext context = null) => TaskSyncCall.Execute(GetCharacteristicUsagesAsync, characteristicId, context);
    }

    public abstract partial class AppClient
    {
        [AttachedTo("GetClientConfigurations")]
        public virtual List<ClientConfiguration> GetClientConfigurations(ClientCallContext context = null) => TaskSyncCall.Execute(GetClientConfigurationsAsync, context);

        /// <summary>
        /// Returns the same element type as GetClientConfigurations. The two wrappers differ only
        /// in the async method they forward to.
        /// </summary>
        [AttachedTo("GetWebConfigurations")]
        public virtual List<ClientConfiguration> GetWebConfigurations(ClientCallContext context = null) => TaskSyncCall.Execute(GetWebConfigurationsAsync, context);

        [AttachedTo("GetDefaultConfiguration")]
        public virtual ClientConfiguration GetDefaultConfiguration(ClientCallContext context = null) => TaskSyncCall.Execute(GetDefaultConfigurationAsync, context);

        [AttachedTo("SaveClientConfiguration")]
        public virtual void SaveClientConfiguration(ClientConfiguration configuration, ClientCallContext context = null) => TaskSyncCall.Execute(SaveClientConfigurationAsync, configuration, context);

        [AttachedTo("DeleteClientConfiguration")]
        public virtual bool DeleteClientConfiguration(Guid configurationGuid, ClientCallContext context = null) => TaskSyncCall.Execute(DeleteClientConfigurationAsync, configurationGuid, context);

        /// <summary>
        /// The Stream returned by Execute goes straight to the caller. Nothing here reads, rewinds
        /// or disposes it, so closing it is the caller's job.
        /// </summary>
        [AttachedTo("ExportClientConfigurations")]
        public virtual Stream ExportClientConfigurations(List<Guid> guids, ClientCallContext context = null) => TaskSyncCall.Execute(ExportClientConfigurationsAsync, guids, context);

        /// <summary>
        /// data is passed on without being read, rewound or disposed here. Its position and
        /// lifetime stay with the caller.
        /// </summary>
        [AttachedTo("ImportClientConfigurations")]
        public virtual List<ClientConfiguration> ImportClientConfigurations(Stream data, ClientCallContext context = null) => TaskSyncCall.Execute(ImportClientConfigurationsAsync, data, context);

        /// <summary>
        /// The constructor is protected because AppClient is abstract. settings go unchanged to the
        /// ServiceClient base constructor, and nothing else is initialised here.
        /// </summary>
        protected AppClient(ClientSettings settings)
            : base(settings)
        {
        }


        [AttachedTo("Connect")]
        public virtual ConnectionResult Connect(ConnectionParameters parameters, ClientCallContext context = null) => TaskSyncCall.Execute(ConnectAsync, parameters, context);

        /// <summary>
        /// Disconnect does not raise PerformDisconnect itself; that event fires only when a derived
        /// class calls RaisePerformDisconnect.
        /// </summary>
        [AttachedTo("Disconnect")]
        public virtual void Disconnect(ClientCallContext context = null) => TaskSyncCall.Execute(DisconnectAsync, context);


        /// <summary>
        /// Subscribers receive this client as sender and the NotificationData object unchanged.
        /// Handlers run synchronously on whichever thread calls RaiseNotify.
        /// </summary>
        public event EventHandler<NotificationData> Notify;

        protected void RaiseNotify(NotificationData data)
        {
            // The null-conditional invoke reads the delegate once, so nothing happens when there
            // are no subscribers, and an unsubscribe racing this line cannot cause a
            // NullReferenceException. An exception thrown by one handler stops the remaining
            // handlers and propagates to the caller of RaiseNotify.
            Notify?.Invoke(this, data);
        }


        /// <summary>
        /// This event carries no payload, so subscribers learn only that the sender wants a
        /// disconnect handled.
        /// </summary>
        public event EventHandler PerformDisconnect;

        protected void RaisePerformDisconnect()
        {
            // EventArgs.Empty is a shared instance, so no allocation happens per raise. As with
            // Notify, an exception from a handler reaches the caller and skips later handlers.
            PerformDisconnect?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract partial class AppClient
    {
        /// <summary>
        /// Any number of client view ids travel in one array, forwarded unchanged. An empty array
        /// is still sent as a call.
        /// </summary>
        [AttachedTo("CloseUserConnection")]
        public virtual void CloseUserConnection(int[] clientViewIds, ClientCallContext context = null) => TaskSyncCall.Execute(CloseUserConnectionAsync, clientViewIds, context);

        [AttachedTo("IsSameHost")]
        public virtual bool IsSameHost(string hostNameOrAddress, ClientCallContext context = null) => TaskSyncCall.Execute(IsSameHostAsync, hostNameOrAddress, context);

        [AttachedTo("GetConnectedUsers")]
        public virtual List<ConnectionInfo> GetConnectedUsers(ClientCallContext context = null) => TaskSyncCall.Execute(GetConnectedUsersAsync, context);

        /// <summary>
        /// The defaults id = -1 and options = true are compile-time constants copied into each call
        /// site. Changing them here affects existing callers only after they are recompiled.
        /// </summary>
        [AttachedTo("GetClientView")]
        public virtual ClientView GetClientView(int id = -1, bool options = true, ClientCallContext context = null) => TaskSyncCall.Execute(GetClientViewAsync, id, options, context);

        /// <summary>
        /// expirationDate is nullable and forwarded as is, so null reaches ChangePasswordAsync as
        /// null. Both password strings pass through this method untouched.
        /// </summary>
        [AttachedTo("ChangePassword")]
        public virtual bool ChangePassword(int userId, string oldPassword, string newPassword, DateTime? expirationDate, ClientCallContext context = null) => TaskSyncCall.Execute(ChangePasswordAsync, userId, oldPassword, newPassword, expirationDate, context);

        /// <summary>
        /// The three master-password calls take the user id first, matching ChangePassword.
        /// </summary>
        [AttachedTo("IsMasterPasswordExists")]
        public virtual bool IsMasterPasswordExists(int userId, ClientCallContext context = null) => TaskSyncCall.Execute(IsMasterPasswordExistsAsync, userId, context);

        [AttachedTo("SetMasterPassword")]
        public virtual bool SetMasterPassword(int userId, string masterPassword, ClientCallContext context = null) => TaskSyncCall.Execute(SetMasterPasswordAsync, userId, masterPassword, context);

        /// <summary>
        /// Takes only the user id and no password string, unlike SetMasterPassword and
        /// ChangePassword.
        /// </summary>
        [AttachedTo("SetPasswordFromMasterPassword")]
        public virtual bool SetPasswordFromMasterPassword(int userId, ClientCallContext context = null) => TaskSyncCall.Execute(SetPasswordFromMasterPasswordAsync, userId, context);
    }
}
