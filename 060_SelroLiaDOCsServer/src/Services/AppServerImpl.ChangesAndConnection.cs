/*
 * Exposes server-side RPC endpoints that change reference objects, hierarchy links, object order,
 * product structures, workflows and client configurations, and that manage the connection
 * lifecycle. Nearly every data endpoint follows one path: it opens a DatabaseClientMethodSession
 * from SessionData and the call context, builds a gateway on session.Database, calls one gateway
 * method and returns its result as an already completed ValueTask before the session is disposed.
 * A few endpoints also open a DatabaseSession, and only RemoveReferenceData and DeleteObjects call
 * Commit on it. Connect fills the shared fields _sessionData, _removeSessionOnClose and
 * _internalSessionId, which SessionData, Disconnect, CloseUserConnection and Dispose then read, so
 * Connect has to succeed before any endpoint that goes through SessionData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Services.App;
using SelroLia.DOCs.Server.Sessions;

namespace SelroLia.DOCs.Server.Services
{
    internal sealed partial class AppServerImpl : AppServer, IDisposable
    {
        /// <summary>
        /// The gateway call runs synchronously inside the using block, so the work is finished and
        /// the session disposed before the caller awaits the returned ValueTask; no DatabaseSession
        /// is opened here, so any transaction for these changes is left to ReferenceObjectsWriter.
        /// </summary>
        public override ValueTask<ChangeObjectsResult> ChangeObjects(ChangeObjectsData data, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var result = ReferenceObjectsWriter.ChangeObjects(session.Database, SessionData, data);
                return new ValueTask<ChangeObjectsResult>(result);
            }
        }

        public override ValueTask<DeleteOperationResult> RemoveReferenceData(int groupId, int objectId, ServerCallContext context)
        {
            // The delete runs in one unit that ends with Commit, as DeleteObjects' deletes do.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (DatabaseSession dbSession = new DatabaseSession(session.Database, nameof(RemoveReferenceData), true, IsolationLevel.Unspecified))
            {
                // The gateway is bound to the reference group given by groupId, and objectId is
                // then resolved within that group.
                var gateway = new ReferenceGateway(session.Database, SessionData, groupId);
                var result = gateway.DeleteRecord(objectId, false, true);
                // Commit is reached only when DeleteRecord returns normally; if it throws, the
                // exception leaves both using blocks without this call.
                dbSession.Commit();
                return new ValueTask<DeleteOperationResult>(result);
            }
        }

        /// <summary>
        /// All objects in the list are deleted by one writer call and confirmed by a single Commit,
        /// so they share one outcome at the commit step; the string passed as the session name is
        /// the one shown, not this method's name.
        /// </summary>
        public override ValueTask<Dictionary<int, DeleteOperationResult>> DeleteObjects(List<ObjectKey> objects, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (DatabaseSession dbSession = new DatabaseSession(session.Database, "ChangeObjects", true, IsolationLevel.Unspecified))
            {
                // The result maps an int key to a DeleteOperationResult for each deletion the
                // writer reports.
                var result = ReferenceObjectsWriter.DeleteObjects(session.Database, SessionData, objects, true);

                dbSession.Commit();

                return new ValueTask<Dictionary<int, DeleteOperationResult>>(result);
            }
        }

        public override ValueTask UnlockReferenceData(int groupId, int[] objectIds, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                // Only this endpoint in this part records profiler request data, and it does so
                // before any work so the profiled call carries the reference group id even if the
                // unlock fails.
                session.SetProfilerRequestData(new MethodParameters
                {
                    ReferenceId = groupId,
                });

                var referenceDeleteGateway = new ReferenceGateway(session.Database, SessionData, groupId);
                referenceDeleteGateway.UnlockRecords(objectIds);
                // default for a non-generic ValueTask is an already completed task, equivalent to
                // new ValueTask().
                return default;
            }
        }

        public override ValueTask<List<HierarchyLinkData>> SaveComplexHierarchyLinks(int masterGroupId, HierarchyLinkData[] links, List<int> editableStructures, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                // The master group is loaded first because ComplexHierarchyReferenceGateway is
                // built from the loaded group object here, not from its id; the same three steps
                // open CheckLoopingComplexHierarchyLinks and CheckComplexHierarchyLinks.
                var references = new ParameterGroupsGateway(session.Database, SessionData);
                var admin = references.GetParameterGroup(masterGroupId, true, true, true);
                var complexHierarchy = new ComplexHierarchyReferenceGateway(admin, session.Database, SessionData);

                // editableStructures is passed through together with the fixed flags and null
                // arguments, and the saved links come back as the result.
                var result = complexHierarchy.SaveLinks(links, true, true, null, editableStructures, null);
                return new ValueTask<List<HierarchyLinkData>>(result);
            }
        }

        public override ValueTask<List<Guid>> CheckLoopingComplexHierarchyLinks(int masterGroupId, List<CheckHierarchyLinkData> links, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var references = new ParameterGroupsGateway(session.Database, SessionData);
                var admin = references.GetParameterGroup(masterGroupId, true, true, true);
                var complexHierarchy = new ComplexHierarchyReferenceGateway(admin, session.Database, SessionData);

                // The returned list holds Guid values produced by the looping check on the
                // supplied links; an empty list is what comes back when the gateway reports none.
                var result = complexHierarchy.CheckLooping(links);
                return new ValueTask<List<Guid>>(result);
            }
        }

        public override ValueTask<IReadOnlyCollection<CheckLinkResultData>> CheckComplexHierarchyLinks(int masterGroupId, IReadOnlyCollection<int> parents, IReadOnlyCollection<int> children, int structureTypeId, bool isPrototypes, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var references = new ParameterGroupsGateway(session.Database, SessionData);
                var admin = references.GetParameterGroup(masterGroupId, true, true, true);
                var complexHierarchy = new ComplexHierarchyReferenceGateway(admin, session.Database, SessionData);

                // parents and children are passed as separate collections along with the structure
                // type and the prototype flag, and one CheckLinkResultData per checked result is
                // returned as a read-only collection.
                var result = complexHierarchy.CheckLinks(parents, children, structureTypeId, isPrototypes);
                return new ValueTask<IReadOnlyCollection<CheckLinkResultData>>(result);
            }
        }

        public override ValueTask<bool> SetLinkContext(int linkId, int masterId, int slaveId, byte[] contextData, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (new DatabaseSession(session.Database))
            {
                // linkId is used both as the gateway's group argument and as the first argument of
                // SetLinkContext.
                var gateway = new ReferenceGateway(session.Database, SessionData, linkId);
                // contextData is handed over as raw bytes; the bool result comes straight from the
                // gateway.
                return new ValueTask<bool>(gateway.SetLinkContext(linkId, masterId, slaveId, contextData));
            }
        }

        public override ValueTask SetGlobalValues(int referenceId, int objectId, List<Parameter> values, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new ReferenceGateway(session.Database, SessionData, referenceId);
                gateway.SetGlobalValues(objectId, values);
                return new ValueTask();
            }
        }

        public override ValueTask<bool> SetMainHierarchyLink(int referenceId, int hierarchyGroupId, int objectId, Guid mainLinkGuid, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                // Unlike the link-saving endpoints, this gateway is built directly from the
                // reference and hierarchy group ids without loading the group first.
                var gateway = new ComplexHierarchyReferenceGateway(referenceId, hierarchyGroupId, session.Database, SessionData);
                return new ValueTask<bool>(gateway.ChangePrimaryLink(objectId, mainLinkGuid, true));
            }
        }

        public override ValueTask<List<NewObjectOrder>> MoveReferenceObject(int groupId, int objectId, bool up, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var referenceDeleteGateway = new ReferenceGateway(session.Database, SessionData, groupId);
                // up selects the direction of a single step; the returned NewObjectOrder list
                // carries the order values the gateway reports after the move.
                var result = referenceDeleteGateway.MoveObject(objectId, up, 0);
                return new ValueTask<List<NewObjectOrder>>(result);
            }
        }

        public override ValueTask<List<NewObjectOrder>> SwapObjectOrders(int groupId, int firstObjectId, int secondObjectId, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var referenceDeleteGateway = new ReferenceGateway(session.Database, SessionData, groupId);
                // Both objects must belong to the group passed to the gateway, since the gateway
                // is bound to groupId.
                var result = referenceDeleteGateway.SwapObjectOrders(firstObjectId, secondObjectId);
                return new ValueTask<List<NewObjectOrder>>(result);
            }
        }

        public override ValueTask<List<NewObjectOrder>> MoveReferenceObjects(int groupId, List<int> objectIds, int order, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new ReferenceGateway(session.Database, SessionData, groupId);
                // order is the target position passed to the gateway for the whole list of
                // objects, and the new orders are returned as the result.
                var result = gateway.MoveObjects(objectIds, order);
                return new ValueTask<List<NewObjectOrder>>(result);
            }
        }

        public override ValueTask CopyProductStructureChanges(int sourceId, int destinationId, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                // Product structure operations take the gateway straight from the session
                // database, whereas ReplaceProductByStructure builds it from a hierarchy gateway.
                var gateway = new ProductStructuresGateway(session.Database, SessionData);
                gateway.CopyStructureChanges(sourceId, destinationId);
                return new ValueTask();
            }
        }

        public override ValueTask RestoreHierarchyLinkInPS(Guid linkId, int productStructureId, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new ProductStructuresGateway(session.Database, SessionData);
                gateway.RestoreHierarchyLink(linkId, productStructureId);
                return new ValueTask();
            }
        }

        public override ValueTask IncreaseSelectionObjectRank(int referenceId, int objectId, string contextName, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                // contextName is passed through so the rank increase applies to that named context
                // for the given reference object.
                var gateway = new SelectionObjectsRankingGateway(session.Database, SessionData);
                gateway.IncreaseSelectionObjectRank(referenceId, objectId, contextName);
                return new ValueTask();
            }
        }

        public override ValueTask ReplaceProductByStructure(int productStructure, Guid hierarchyLink, int replacement, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var references = new ParameterGroupsGateway(session.Database, SessionData);

                // The replacement always works against the system Nomenclature group, whatever
                // group the product structure belongs to.
                var referenceGroup = references.GetParameterGroup(SystemParameterGroups.Nomenclature, true);
                // The structures gateway is composed from a complex hierarchy gateway that shares
                // the already created ParameterGroupsGateway and the loaded Nomenclature group.
                var structuresGateway = new ProductStructuresGateway(new ComplexHierarchyReferenceGateway(references, referenceGroup));

                structuresGateway.ReplaceProductByStructure(productStructure, hierarchyLink, replacement);
                return new ValueTask();
            }
        }

        public override ValueTask SetObjectsOwner(int[] objects, int reference, int user, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                // The gateway is bound to the reference id, and every id in objects is treated as
                // an object of that reference when user is assigned as owner.
                var referenceSetObjectsOwnerGateway = new ReferenceGateway(session.Database, SessionData, reference);
                referenceSetObjectsOwnerGateway.SetObjectsOwner(objects, user);
                return new ValueTask();
            }
        }

        public override ValueTask<List<KeyValuePair<int, string>>> UpdateTechnologyOperationNumbers(List<int> processIds,
            int first, int step, int length, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new TechnologyGateway(session.Database, SessionData);
                // first, step and length are passed unchanged to the gateway, which returns pairs
                // of an int id and its new number text.
                return new ValueTask<List<KeyValuePair<int, string>>>(gateway.UpdateOperationNumbers(processIds, first, step, length));
            }
        }

        public override ValueTask<List<KeyValuePair<int, string>>> UpdateTechnologyStepNumbers(List<int> operationIds,
            int first, int step, int length, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new TechnologyGateway(session.Database, SessionData);
                // Same numbering scheme as UpdateTechnologyOperationNumbers, applied to steps of
                // the listed operations.
                return new ValueTask<List<KeyValuePair<int, string>>>(gateway.UpdateStepNumbers(operationIds, first, step, length));
            }
        }

        public override ValueTask<CopyObjectsResult> CopyObjects(CopyObjectsParameters parameters, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                // The reference id taken from the parameters selects the gateway, and the whole
                // parameter object is then passed to CreateCopy.
                var gateway = new ReferenceGateway(session.Database, SessionData, parameters.ReferenceId);
                var result = gateway.CreateCopy(parameters);
                return new ValueTask<CopyObjectsResult>(result);
            }
        }

        public override ValueTask<List<ObjectKey>> AddWorkflowObjects(int workflowId, List<ObjectKey> objects, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new WorkflowGateway(session.Database, SessionData);
                // The result is the ObjectKey list returned by AddObjects, which can differ from
                // the input list.
                var result = gateway.AddObjects(workflowId, objects);
                return new ValueTask<List<ObjectKey>>(result);
            }
        }

        public override ValueTask RemoveWorkflowObjects(int workflowId, List<GroupObjects<int>> objects, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new WorkflowGateway(session.Database, SessionData);
                // Objects are grouped by GroupObjects<int>, so removals are passed per group
                // rather than as flat keys.
                gateway.RemoveObjects(workflowId, objects);
                return new ValueTask();
            }
        }

        public override ValueTask<List<ObjectFlag>> SetWorkflowWorkStage(int taskId, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new WorkflowGateway(session.Database, SessionData);
                // The returned flags are whatever the gateway reports after moving the task to its
                // work stage.
                var result = gateway.SetWorkStage(taskId);
                return new ValueTask<List<ObjectFlag>>(result);
            }
        }

        public override ValueTask<ApplySolutionResult> ApplyWorkflowSolution(int taskId, Guid solutionGuid, string resolution, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new WorkflowGateway(session.Database, SessionData);
                // solutionGuid picks the solution and resolution is passed on as text.
                var result = gateway.ApplySolution(taskId, solutionGuid, resolution);
                return new ValueTask<ApplySolutionResult>(result);
            }
        }

        public override ValueTask ImportFromParentStructure(int hierarchyGroupId, IReadOnlyCollection<int> objectsIds, int sourceStructureId, int parentStructureId, int designContextId, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new StructureTypesGateway(session.Database, SessionData);
                // All five ids are forwarded unchanged; this endpoint returns nothing, so callers
                // see only success or an exception.
                gateway.ImportFromParentStructure(hierarchyGroupId, objectsIds, sourceStructureId, parentStructureId, designContextId);
                return new ValueTask();
            }
        }

        public override ValueTask<int> ReplaceRepresentation(int instanceGroupId, int instanceId, int sourceObjectRepresentationId, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new InstancesGateway(instanceGroupId, session.Database, SessionData);
                // The int returned is the value ReplaceRepresentation gives back for the instance
                // in the given instance group.
                return new ValueTask<int>(gateway.ReplaceRepresentation(instanceId, sourceObjectRepresentationId));
            }
        }

        public override ValueTask<List<CharacteristicUsageData>> GetCharacteristicUsages(int characteristicId, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new CharacteristicsGateway(session.Database, SessionData);
                return new ValueTask<List<CharacteristicUsageData>>(gateway.FindCharacteristicUsages(characteristicId));
            }
        }

        public override ValueTask<List<ClientConfiguration>> GetClientConfigurations(ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new ClientConfigurationsGateway(session.Database, SessionData);
                // Entries whose Guid equals Guid.Empty are dropped from desktop client
                // configurations; the returned list follows the enumeration order of the
                // dictionary's Values.
                return new ValueTask<List<ClientConfiguration>>(gateway.GetConfigurations(type: ConfigurationType.ClientConfiguration).Values
                    .Where(c => c.Guid != Guid.Empty).ToList());
            }
        }

        public override ValueTask<List<ClientConfiguration>> GetWebConfigurations(ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new ClientConfigurationsGateway(session.Database, SessionData);
                // Web configurations come back unfiltered, so entries with an empty Guid stay in
                // this list.
                return new ValueTask<List<ClientConfiguration>>(gateway.GetConfigurations(type: ConfigurationType.WebConfiguration).Values.ToList());
            }
        }

        public override ValueTask<ClientConfiguration> GetDefaultConfiguration(ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new ClientConfigurationsGateway(session.Database, SessionData);
                return new ValueTask<ClientConfiguration>(gateway.GetDefaultConfiguration());
            }
        }

        public override ValueTask SaveClientConfiguration(SelroLia.DOCs.Data.ClientConfiguration configuration, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new ClientConfigurationsGateway(session.Database, SessionData);
                // The two false flags are fixed here, so every save through this endpoint uses the
                // same options.
                gateway.Save(configuration, false, false);
                return new ValueTask();
            }
        }

        public override ValueTask<bool> DeleteClientConfiguration(Guid configurationGuid, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                var gateway = new ClientConfigurationsGateway(session.Database, SessionData);
                // The bool result comes from the gateway's Delete for the given Guid.
                return new ValueTask<bool>(gateway.Delete(configurationGuid));
            }
        }

        public override ValueTask<Stream> ExportClientConfigurations(List<Guid> guids, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (new DatabaseSession(session.Database))
            {
                var gateway = new ClientConfigurationsGateway(session.Database, SessionData);
                return new ValueTask<Stream>(gateway.Export(guids));
            }
        }

        public override ValueTask<List<ClientConfiguration>> ImportClientConfigurations(Stream stream, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (new DatabaseSession(session.Database))
            {
                var gateway = new ClientConfigurationsGateway(session.Database, SessionData);
                // Import is called with both flags false and returns the configurations it
                // produced from the stream.
                return new ValueTask<List<ClientConfiguration>>(gateway.Import(stream, false, false));
            }
        }

        /// <summary>
        /// A static constructor runs once, before the first instance is created or any static
        /// member is used, so the full-text search subscription is created once no matter how many
        /// connections open.
        /// </summary>
        static AppServerImpl()
        {
            FullTextSearchEventSubscription.Create();
        }

        #region Private Accessors

        /// <summary>
        /// Throws InvalidOperationException, with the property name as its message, while
        /// _sessionData is still null, so endpoints that use it fail until Connect has assigned it;
        /// Disconnect and Dispose read the field directly and do not hit this check.
        /// </summary>
        private ClientSessionData SessionData
        {
            get
            {
                if (_sessionData == null)
                    throw new InvalidOperationException(nameof(SessionData));
                return _sessionData;
            }
        }

        #endregion

        #region AppServer

        /// <summary>
        /// Every exception from an endpoint is turned by Fault.Build into a ServiceDetailException
        /// that carries the calling method's name.
        /// </summary>
        public override ServiceDetailException OnError(Exception e, string methodName) => Fault.Build(methodName, e);

        public override void LogError(Exception exception) => Fault.LogError(exception);

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // All connection state from Connect is passed to ConnectionManager.Close, including
            // _sessionData and _internalSessionId, which keep their default values if Connect
            // never ran.
            ConnectionManager.Close(_sessionData, _removeSessionOnClose, _internalSessionId, _subscriptions);

            // Tells the garbage collector that this instance needs no finalization once it has
            // been disposed.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IApplicationServer

        /// <summary>
        /// The tuple deconstruction assigns the result and three fields at once, so _sessionData,
        /// _removeSessionOnClose and _internalSessionId are set only after ConnectAsync completes;
        /// ConfigureAwait(false) lets the continuation run on any thread.
        /// </summary>
        public override async ValueTask<ConnectionResult> Connect(ConnectionParameters parameters, ServerCallContext context)
        {
            (ConnectionResult result, _sessionData, _removeSessionOnClose, _internalSessionId) =
                await ConnectionManager.ConnectAsync(parameters, context, _subscriptions, this).ConfigureAwait(false);

            return result;
        }

        public override ValueTask<AuthTokenData> GenerateAuthToken(string clientId, ConnectionParameters parameters, ServerCallContext context)
        {
            // Token generation goes straight to ConnectionManager and does not touch SessionData,
            // so it works before Connect.
            return ConnectionManager.GenerateTokenAsync(clientId, parameters, context);
        }

        public override ValueTask<AuthTokenData> RefreshAuthToken(string refreshToken, string clientId, ConnectionParameters parameters, ServerCallContext context)
        {
            // The refresh token and client id are passed to ConnectionManager together with the
            // call context.
            return ConnectionManager.RefreshAuthTokenAsync(refreshToken, clientId, context);
        }

        public override ValueTask Disconnect(ServerCallContext context)
        {
            // Disconnect only marks the session as shut down normally, and only when
            // _removeSessionOnClose is true; the actual release is left to Dispose.
            if (_removeSessionOnClose)
                _sessionData.NormalShutdown = true;

            return default;
        }

        public override ValueTask CloseUserConnection(int[] clientViewIds, ServerCallContext context)
        {
            // Only administrators may close other users' connections; for anyone else the call
            // ends here with an AccessDenied fault.
            if (!SessionData.Access.IsAdministrator)
                throw Fault.Build(FaultType.AccessDenied, null);

            // ToArray takes a snapshot of the matching sessions first, so disconnecting or
            // disposing callbacks cannot change the sequence being iterated; an empty
            // clientViewIds matches no session.
            foreach (var session in SessionManager.GetSessions().Where(s => clientViewIds.Contains(s.ClientViewId)).ToArray())
            {
                try
                {
                    // System sessions and the caller's own session are always skipped, so an
                    // administrator cannot end their own connection this way.
                    if (session.IsSystem || ReferenceEquals(session, _sessionData))
                        continue;

                    foreach (var callback in session.GetAssociatedCallbacks())
                    {
                        // An AppServer callback with an open PerformDisconnect channel is sent a
                        // disconnect signal; any other callback, including an AppServer whose
                        // channel is not open, is disposed if it implements IDisposable.
                        if (callback is AppServer app && app.PerformDisconnect?.IsOpened() == true)
                            app.PerformDisconnect.Write();
                        else if (callback is IDisposable disposable)
                            disposable.Dispose();
                    }
                }
                catch (Exception exception)
                {
                    // A failure for one session is logged as a warning and the loop carries on
                    // with the remaining sessions.
                    ApplicationServerService.NLog.Warn(exception);
                }
            }
            return default;
        }

        /// <summary>
        /// The host comparison needs no session or database, so it works before Connect.
        /// </summary>
        public override ValueTask<bool> IsSameHost(string hostNameOrAddress, ServerCallContext context) =>
            new ValueTask<bool>(AppManager.IsSameHost(hostNameOrAddress));

        #endregion
    }
}
